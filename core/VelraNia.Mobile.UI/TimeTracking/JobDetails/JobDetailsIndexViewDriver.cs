/*
 * Drives the job details screen for one job. On each appearance it subscribes to the view's event
 * streams, loads the job from the server or falls back to the job passed in, and fills in the
 * name, address, stage, customer, communication, clock and follow controls. Later taps go to
 * handlers that check network reachability before updating the stage, editing, or creating a
 * quote. Clock-in runs from the tap through optional location permission and enabled checks to
 * ClockInAsync, which hands the chosen task back through the view params. _serverJob is the shared
 * state set by InitializeView and read by most handlers.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Domain.Jobs;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Quotes;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.UI.TimeTracking.TaskPicker;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Extensions;
using Task = System.Threading.Tasks.Task;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.Pickers;
using Autofac;
using System.Reactive;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Jobs;
using Xamarin.Essentials;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.Models.Common;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.UI.TimeTracking.JobDetails
{
	public class JobDetailsIndexViewDriver : ViewDriver<IJobDetailsIndexView>
	{
		/// <summary>
		/// Company job stages sorted by their Order value. The list stays empty when the settings
		/// have none, so the stage picker is then loaded with an empty list.
		/// </summary>
		private List<JobStage> _jobStages = new List<JobStage>();
		/// <summary>
		/// Each subscription field is disposed before it is replaced in OnViewAppearedAsync, and
		/// disposed and nulled in OnViewCompleted, so repeated appearances do not stack handlers.
		/// </summary>
		private IDisposable _backTapObs;
		private IDisposable _geoFenceInfoTapObs;
		private IDisposable _navigationTapObs;
		private IDisposable _clockActionTapObs;
		private IDisposable _locationSelectedObs;
		private IDisposable _mapReadyObs;
		private IDisposable _locationEnabledObs;
		private IDisposable _permissionResultObs;
		private IDisposable _updateStageTapObs;
		private IDisposable _stageSelectedObs;
		private IDisposable _onFollowTapped;
		private IDisposable _commentUpdatedObs;
		private IDisposable _customerTapObs;
		private IDisposable _editTapObs;
		private IDisposable _createQuoteTapObs;
		private IDisposable _pushObjectEventObs;
		/// <summary>
		/// Set when geocoding returns exactly one match or when the user picks a location on the
		/// map, and reset to null on each map-ready event. While it is null, the navigation tap
		/// does nothing.
		/// </summary>
		private GeocodeResult _selectedLocation;
		/// <summary>
		/// Copied from the user's permissions in OnViewReady. It stays false when the current user
		/// is not an AuthenticatedUser, so clock-in then skips the location checks.
		/// </summary>
		private bool _locationRequiredForClockin;
		/// <summary>
		/// The job shown on screen, loaded by InitializeView. It can be the same object as
		/// _currentJob when the server returns null. Stage and customer selection change it in
		/// place.
		/// </summary>
		private Job _serverJob;
		private readonly IReportingService _reportingService;
		/// <summary>
		/// The job passed in the view params. Only its JobId and its use as a fallback when the
		/// server returns nothing are needed.
		/// </summary>
		private readonly Job _currentJob;
		private readonly INavigationService _navigationService;
		private readonly Func<User> _getUser;
		private readonly ITimeClock _timeClock;
		private readonly IPickerHelper _pickerHelper;
		private readonly ILocationService _locationService;
		private readonly IJobService _jobService;
		private readonly IGeocoder _geocoder;
		private readonly JobDetailsViewParams _viewParams;
		private readonly IEmployeeService _employeeService;
		private readonly INetworkStatus _networkStatus;
		private readonly ICommentService _commentService;
		private readonly IAttachmentServiceV2 _attachmentService;
		private readonly ICommunicationTabService _communicationTabService;
		private readonly ICustomerService _customerService;
		private readonly ISynchronizer _synchronizer;
		private readonly IViewFactory _viewFactory;
		private readonly IPushObjectEventNotification _pushObjectEventObservable;

		public JobDetailsIndexViewDriver(
			IJobDetailsIndexView view,
			JobDetailsViewParams viewParams,
			IReportingService reporting,
			INavigationService navigationService,
			Func<User> getUser,
			ITimeClock timeClock,
			IPickerHelper pickerHelper,
			ILocationService locationService,
			IJobService jobService,
			IGeocoder geocoder,
			IEmployeeService employeeService,
			ICommentService commentService,
			INetworkStatus networkStatus,
			IAttachmentServiceV2 attachmentService,
			ICommunicationTabService communicationTabService,
			ICustomerService customerService,
			ISynchronizer synchronizer,
			IViewFactory viewFactory,
			IPushObjectEventNotification pushObjectEventObservable)
		{
			_viewParams = viewParams;
			_currentJob = viewParams.SelectedJob;

			_reportingService = reporting;
			_navigationService = navigationService;
			_getUser = getUser;
			_timeClock = timeClock;
			_pickerHelper = pickerHelper;
			_locationService = locationService;
			_jobService = jobService;
			_geocoder = geocoder;
			_employeeService = employeeService;
			_networkStatus = networkStatus;
			_commentService = commentService;
			_attachmentService = attachmentService;
			_communicationTabService = communicationTabService;
			_customerService = customerService;

			_synchronizer = synchronizer;

			_viewFactory = viewFactory;
			_pushObjectEventObservable = pushObjectEventObservable;

			// Selects the communication tab requested by the caller. OnViewCompleted and
			// OnCustomerTapped later reset the tab to 0.
			_communicationTabService.SetCurrentTabId(_viewParams.SelectTabId);

			SetView(view);
		}

		protected override void OnViewReady(IJobDetailsIndexView view)
		{
			// The as cast yields null for any user that is not authenticated, leaving the location
			// requirement false.
			var user = _getUser() as AuthenticatedUser;
			if (user != null)
			{
				_locationRequiredForClockin = user.Permissions.LocationServicesRequired;
			}
		}

		protected override async Task OnViewAppearedAsync(IJobDetailsIndexView view)
		{
			try
			{
				// Loading is shown before any wiring. It is hidden after InitializeView succeeds
				// or in the catch block.
				view.ShowLoading(LocalizedStrings.LoadingJobDetails);

				_updateStageTapObs?.Dispose();
				_updateStageTapObs = view.UpdateStageMenuTapped.Subscribe(OnUpdateStageMenuTapped);

				_stageSelectedObs?.Dispose();
				// Subscribe does not wait for the async lambda, so stage selections that arrive
				// close together can run OnStageSelected concurrently.
				_stageSelectedObs = view.StageSelected.Subscribe(async (stage) =>
				{
					await OnStageSelected(stage);
				});

				_backTapObs?.Dispose();
				_backTapObs = view.BackTapped.Subscribe(OnBackTapped);

				_geoFenceInfoTapObs?.Dispose();
				_geoFenceInfoTapObs = view.GeoFenceInfoTapped.Subscribe(OnGpsGeoFenceInfoTapped);

				_navigationTapObs?.Dispose();
				_navigationTapObs = view.NavigationTapped.Subscribe(OnNavigationTapped);

				_clockActionTapObs?.Dispose();
				_clockActionTapObs = view.ClockActionTapped.Subscribe(OnClockActionTapped);

				_locationSelectedObs?.Dispose();
				_locationSelectedObs = view.LocationSelected.Subscribe(OnLocationSelected);

				_mapReadyObs?.Dispose();
				// This stream is wired before InitializeView runs. OnMapReady ignores ready events
				// that arrive while _serverJob is still null.
				_mapReadyObs = view.MapReady.Subscribe(async isReady => await OnMapReady(isReady));

				_customerTapObs?.Dispose();
				_customerTapObs = view.CustomerTapped.Subscribe(OnCustomerTapped);

				_permissionResultObs?.Dispose();
				_permissionResultObs = view.PermissionResult.Subscribe(OnPermissionResult);

				_locationEnabledObs?.Dispose();
				_locationEnabledObs = view.LocationEnabled.Subscribe(OnCheckLocationResult);

				_createQuoteTapObs?.Dispose();
				_createQuoteTapObs = view.CreateQuoteTapped.Subscribe(OnCreateQuoteTapped);

				_onFollowTapped?.Dispose();
				_onFollowTapped = view.FollowTapped.Subscribe(async(obj) =>
				{
					await OnFollowTapped();
				});

				// Runs after all handlers are attached, so taps during the load already reach the
				// handlers. Handlers that read _serverJob without a null check expect this load to
				// have finished.
				await InitializeView();

				view?.SetupMap();
				view?.HideLoading();

				// If an attachment upload is still running, the loading indicator is shown again.
				// The comment subscription below hides it once the comment service reports an
				// added or updated comment.
				if (_attachmentService.UploadInProgress)
					view?.ShowLoading(LocalizedStrings.AddingAttachment);

				// Unlike the other streams, this one and the edit stream are only subscribed when
				// their field is null. OnViewCompleted nulls the fields so that the next
				// appearance subscribes again.
				if (_commentUpdatedObs == null)
				{
					_commentUpdatedObs = _commentService.CommentAddedUpdatedEvent.Subscribe(isUpdated =>
					{
						if (isUpdated)
						{
							view?.HideLoading();
						}
					});
				}

				if (_editTapObs == null)
					_editTapObs = view.EditTapped.Subscribe(OnEditTapped);

				_pushObjectEventObs?.Dispose();
				// Push sync events for a Job with this job's id trigger a full reload of the
				// screen. Other objects and other jobs are ignored.
				_pushObjectEventObs = _pushObjectEventObservable.Queue.Subscribe(async state =>
				{
					if (state.IsType(MobileAppObjectSyncType.Job, _currentJob.JobId))
						await InitializeView();
				});
			}
			catch (Exception ex)
			{
				// Any failure while wiring or loading is reported, shown as a generic error, and
				// the loading indicator is cleared.
				_reportingService.HandledException(ex);
				view?.OnError(LocalizedStrings.SorrySomethingWentWrong);
				view?.HideLoading();
			}
		}

		/// <summary>
		/// Disposes and nulls every subscription, so the next OnViewAppearedAsync starts fresh,
		/// including the null-guarded comment and edit streams.
		/// </summary>
		protected override void OnViewCompleted()
		{
			_backTapObs?.Dispose();
			_backTapObs = null;

			_geoFenceInfoTapObs?.Dispose();
			_geoFenceInfoTapObs = null;

			_navigationTapObs?.Dispose();
			_navigationTapObs = null;

			_clockActionTapObs?.Dispose();
			_clockActionTapObs = null;

			_locationSelectedObs?.Dispose();
			_locationSelectedObs = null;

			_mapReadyObs?.Dispose();
			_mapReadyObs = null;

			_locationEnabledObs?.Dispose();
			_locationEnabledObs = null;

			_permissionResultObs?.Dispose();
			_permissionResultObs = null;

			_stageSelectedObs?.Dispose();
			_stageSelectedObs = null;

			_updateStageTapObs?.Dispose();
			_updateStageTapObs = null;

			_onFollowTapped?.Dispose();
			_onFollowTapped = null;

			_customerTapObs?.Dispose();
			_customerTapObs = null;

			_editTapObs?.Dispose();
			_editTapObs = null;

			// Puts the communication tab service back on tab 0 when the screen finishes.
			_communicationTabService.SetCurrentTab(0);

			_commentUpdatedObs?.Dispose();
			_commentUpdatedObs = null;

			_createQuoteTapObs?.Dispose();
			_createQuoteTapObs = null;

			_pushObjectEventObs?.Dispose();
			_pushObjectEventObs = null;
		}

		private async Task InitializeView()
		{
			// The server request and FillCustomer run on the thread pool. A null server result
			// falls back to _currentJob, so the screen still fills while offline.
			_serverJob = await Task.Run(async () =>
			{
				var job = await _jobService.RequestJobFromServer(_currentJob.JobId) ?? _currentJob;
				_jobService.FillCustomer(job);
				return job;
			});
			View?.SetJobName(_serverJob.NameTrim);
			if (_serverJob.Description != null)
				View?.SetJobDescription(_serverJob.Description);
			if (_serverJob.JobNumberTrim != null)
				View?.SetJobNumber(_serverJob.JobNumberTrim);
			if (_serverJob.JobAddress != null)
			{
				// Non-null address parts are joined with newlines. For example, a street line and
				// a city/state/zip line with no country give two lines, and a null part leaves no
				// blank line.
				List<string> addressParts = new List<string>();
				if (_serverJob.JobAddress.StreetDisplay != null)
					addressParts.Add(_serverJob.JobAddress.StreetDisplay);
				if (_serverJob.JobAddress.CityStateZip != null)
					addressParts.Add(_serverJob.JobAddress.CityStateZip);
				if (_serverJob.JobAddress.CountryDisplay != null)
					addressParts.Add(_serverJob.JobAddress.CountryDisplay);

				View?.SetAddress(string.Join("\n", addressParts));
			}
			if (!_serverJob.Color.IsNullOrEmpty())
				View?.SetJobColor(_serverJob.Color);
			var user = _getUser() as AuthenticatedUser;
			// A missing company settings result is replaced by a default CompanySettings, so later
			// reads of JobStages do not hit null.
			var companySettings = await _employeeService.GetCompanySettings() ?? new CompanySettings();
			Employee employee = null;
			if (user != null)
				employee = await _employeeService.GetEmployeeAsync(user.EmployeeId);
			if (companySettings != null && !companySettings.JobStages.IsNullOrEmpty())
			{
				_jobStages = companySettings.JobStages.OrderBy(a => a.Order).ToList();
			}
			// The edit and update-stage menu items are visible only when the employee record
			// loaded and grants EditJobs. A null user or a failed lookup hides both.
			if (employee != null && employee.Permissions.EditJobs)
			{
				View?.ShowEditMenuItem(true);
				View?.ShowUpdateStageMenuItem(true);
			}
			else
			{
				View?.ShowEditMenuItem(false);
				View?.ShowUpdateStageMenuItem(false);
			}
			if (_serverJob.JobStage != null)
				View?.SetJobStage(_serverJob.JobStage.Name);
			if (_serverJob.LocalCustomerId.HasValue)
			{
				var customer = _customerService.GetCustomerByLocalId(_serverJob.LocalCustomerId.Value);
				if (customer != null)
				{
					// A business customer shows BusinessName. An individual shows the FullName of
					// the contact whose Id matches IndividualContactId. If the name ends up blank,
					// no customer details are set.
					string customerName = string.Empty;

					if (customer.Type == CustomerType.Business)
					{
						customerName = customer.BusinessName;
					}
					else if (customer.Type == CustomerType.Individual && !customer.Contacts.IsNullOrEmpty())
					{
						if (customer.IndividualContactId.HasValue)
						{
							var contact = customer.Contacts.FirstOrDefault(a => a.Id == customer.IndividualContactId.Value);
							if (contact != null)
								customerName = contact.FullName;
						}

					}

					if (!string.IsNullOrWhiteSpace(customerName))
						View?.SetCustomerDetails(customer.Type, customerName, !_viewParams.IsPushedFromCustomerDetails);
				}
			}

            View?.ShowCommunication(_serverJob.JobId, _viewParams.CommentId, _serverJob.LocalCustomerId);

			if (user != null)
			{
				// Looks up the current user's entry in the time clock state. Clocked in or on
				// break shows the switch button, clocked out shows the clock-in button, and no
				// matching entry (null) matches no case, so neither button is shown.
				var userState = _timeClock.CurrentContext.CurrentState.FirstOrDefault(a => a.Employee.EmployeeId == user.Employee.EmployeeId);
				switch (userState)
				{
					case ClockedInState _:
					case OnBreakState _:
						{ View?.ShowSwitchButton(); break; }
					case ClockedOutState _:
						{ View?.ShowClockInButton(); break; }


				}
            }
            // Whether quotes can be created comes from the employee service's user permissions,
            // not from the employee loaded above.
            View?.ShowCreateQuoteOption(_employeeService.User.Permissions.EditQuotes);

            await UpdateFollowTextOnUI();
		}

		/// <summary>
		/// Asks the comment service whether the current employee follows this job and sets the
		/// label to Unfollow when following, otherwise Follow. With isShowConfirmation, it also
		/// shows Following or Unfollowed. It does nothing for a non-authenticated user.
		/// </summary>
		private async Task UpdateFollowTextOnUI(bool isShowConfirmation = false)
		{
			var user = _getUser() as AuthenticatedUser;
			if (user == null)
				return;
			var isEntityFollowerExists = await _commentService.CheckIfEntityFollowerExists(CommentAssociationType.Job, _serverJob.JobId, null, user.EmployeeId);
			View?.UpdateFollowText(isEntityFollowerExists ? LocalizedStrings.Unfollow : LocalizedStrings.Follow);
			
			if (isShowConfirmation)
			{
				View?.ShowConfirmationMessage(isEntityFollowerExists ? LocalizedStrings.Following : LocalizedStrings.Unfollowed);
			}
		}

		private async Task OnFollowTapped()
		{
			// The whole toggle runs on the thread pool. Any failure hides loading and is reported
			// without a message to the user.
			await Task.Run(async () =>
			{
				try
				{
					View?.ShowLoading(null);
					var isEntityFollowerExists = await _commentService.CheckIfEntityFollowerExists(CommentAssociationType.Job, _serverJob.JobId, null, _getUser().EmployeeId);
					// This is a toggle: an existing follower is removed and a missing one is
					// added, both using the same job id and employee id.
					var addFollower = !isEntityFollowerExists;

					if (!addFollower)
						await _commentService.DeleteFollowerFromEntity(CommentAssociationType.Job, _serverJob.JobId, null, _getUser().EmployeeId);
					else
						await _commentService.AddFollowerToEntity(CommentAssociationType.Job, _serverJob.JobId, null, _getUser().EmployeeId);
					
					// Re-reads the follower state after the change instead of assuming it, so the
					// label and confirmation reflect what the server now reports.
					await UpdateFollowTextOnUI(true);
					View?.HideLoading();
				}
				catch (Exception ex)
				{
					View?.HideLoading();
					_reportingService.HandledException(ex);
				}
			});
		}

		/// <summary>
		/// Requires network. It loads the job by id through the job service, sets the stage (a null
		/// stage sets JobStageId to 0 and shows an empty label), and sends the update. Only when
		/// the update succeeds are _serverJob and the label changed.
		/// </summary>
		private async Task OnStageSelected(JobStage stage)
		{
			if (_networkStatus.GetInternetReachability())
			{
				View?.ShowLoading(null);
				try
				{
					_reportingService.Event("Job Stage Updated");
					var job = _jobService.GetJob(_serverJob.JobId);
					job.JobStage = stage;
					job.JobStageId = stage != null ? stage.JobStageId : 0;
					if (await _jobService.UpdateJobStage(job))
					{
						_serverJob.JobStage = stage;
						View?.SetJobStage(stage == null ? string.Empty : stage.Name);
					}
					else
					{
						View?.OnError(LocalizedStrings.SorryAnErrorOccurredWhileUpdatingTheJobStage);
					}
				}
				catch (Exception ex)
				{
					_reportingService.HandledException(ex);
					View?.OnError(LocalizedStrings.SorryAnErrorOccurredWhileUpdatingTheJobStage);
				}
				// Reached after success, a false result, or a caught exception, so loading is
				// always cleared in the online path.
				View?.HideLoading();
			}
			else
			{
				View?.ShowWarning(LocalizedStrings.NetworkConnectionRequired, LocalizedStrings.ANetworkConnectionIsRequiredToUpdateTheJobStage);
			}
		}

		private void OnUpdateStageMenuTapped(object o)
		{
			if (_networkStatus.GetInternetReachability())
			{
				// Offers the sorted company stages with the job's current stage marked. The choice
				// comes back through the StageSelected stream to OnStageSelected.
				View?.LoadStages(_jobStages, _serverJob.JobStage);
			}
			else
			{
				View?.ShowWarning(LocalizedStrings.NetworkConnectionRequired, LocalizedStrings.ANetworkConnectionIsRequiredToUpdateTheJobStage);
				_reportingService.Event("Edit Job Stage Tapped Offline");
			}
		}


		/// <summary>
		/// Geocodes the job address on the thread pool. A single match becomes the navigation
		/// target right away, while several matches are all loaded on the map for the user to pick
		/// through LocationSelected. The geofence button and overlay appear only when the job has a
		/// geofence, and the user's position only when location is both enabled and permitted.
		/// </summary>
		private async Task OnMapReady(bool mapReady)
		{
			if (mapReady && _serverJob != null)
			{
				try
				{
					_selectedLocation = null;
					if (_serverJob.JobAddress != null && !string.IsNullOrEmpty(_serverJob.JobAddress.Address))
					{
						// EmptyIfNull turns a null geocoder result into an empty sequence, so the
						// emptiness check below covers both cases.
						var locations = (await Task.Run(async () => await _geocoder.GetLatLonFromAddress(_serverJob.JobAddress.Address))).EmptyIfNull();
						if (!locations.IsNullOrEmpty())
						{
							if (locations.Count() == 1)
							{
								_selectedLocation = locations.ElementAt(0);
							}

							View?.LoadLocations(locations);
						}
					}

					View?.ShowGpsGeoFenceButton(_serverJob.Geofence != null);

					View?.ShowUserLocation(_locationService.CurrentlyEnabled && _locationService.Permitted);
					if (_serverJob.Geofence != null)
						View?.ShowGpsGeoFenceMapOverlay(_serverJob.Geofence);
				}
				catch (GeocoderException ex)
				{
					_reportingService.HandledException(ex);
					View?.OnError(LocalizedStrings.CannotDisplayTheJobLocationAtThisTimePleaseTryAgainLater);
				}
				catch (Exception ex)
				{
					_reportingService.HandledException(ex);
					View?.OnError(LocalizedStrings.SorrySomethingWentWrong);
				}
			}
		}

		private void OnEditTapped(object sender)
		{
			// Editing needs network. When offline, an error is shown, the event is logged, and the
			// editor is not opened.
			if (!_networkStatus.GetInternetReachability())
			{
				View?.OnError(LocalizedStrings.CannotEditJobWhileOffline);
				_reportingService.Event("Edit Job Tapped Offline");
				return;
			}

			var param = new JobTaskAddViewParam {Job = _serverJob};
			View?.ShowEditJob(param);
		}

		private void OnBackTapped(object sender)
		{
			View?.PopView();
		}

		private void OnGpsGeoFenceInfoTapped(object sender)
		{
			View?.ShowGpsGeoFenceInfo();
		}

		/// <summary>
		/// Opens external navigation using the selected geocode result's street, city, state,
		/// postal code and country. It does nothing until a location has been chosen.
		/// </summary>
		private void OnNavigationTapped(object sender)
		{
			if (_selectedLocation == null)
				return;

			_reportingService.Event("Get Directions Selected on Job Card");
			_navigationService.OpenNavigation(new NavigationParameters
			{
				City = _selectedLocation.City,
				Country = _selectedLocation.Country,
				PostalCode = _selectedLocation.Postal,
				State = _selectedLocation.State,
				Street = _selectedLocation.Street
			});
		}

		/// <summary>
		/// Result of the location permission request started by CheckLocationPermissions. Denial
		/// ends the flow silently. Granted but disabled location shows the settings dialog.
		/// Otherwise the clock-in proceeds.
		/// </summary>
		private async void OnPermissionResult(bool locationGranted)
		{
			if (!locationGranted)
				return;

			if (!_locationService.CurrentlyEnabled)
			{
				View?.ShowLocationSettingsDialog(
					LocalizedStrings.LocationRequired,
					LocalizedStrings.LocationServicesMustBeEnabledPleaseEnableTheHighAccuracyModeInYourLocationSettings,
					LocalizedStrings.ViewSettings,
					LocalizedStrings.Cancel);
			}
			else
			{
				await ClockInAsync();
			}
		}

		/// <summary>
		/// Result of the view's location-enabled check. Enabled proceeds to clock-in. Otherwise the
		/// prompt is logged and permission details are shown.
		/// </summary>
		private async void OnCheckLocationResult(bool isLocationEnabled)
		{
			if (isLocationEnabled)
			{
				await ClockInAsync();
			}
			else
			{
				_reportingService.Event("Location Services Prompt at Clock In", new Dictionary<string, string>
				{
					{"Type", "Job Card Clock In Workflow"}
				});

				View?.ShowPermissionDetails();
			}
		}

		/// <summary>
		/// When the user's permissions require location, the view performs the checks and reports
		/// back through the PermissionResult and LocationEnabled streams. Otherwise the clock-in
		/// starts directly.
		/// </summary>
		private async void OnClockActionTapped(object sender)
		{
			if (_locationRequiredForClockin)
			{
				View?.CheckLocationPermissions();
			}
			else
			{
				await ClockInAsync();
			}
		}

		/// <summary>
		/// The driver does not clock in itself. It logs the event and passes the task to the
		/// TaskSelected callback supplied in the view params.
		/// </summary>
		private void OnTaskSelected(TaskCode selectedTask)
		{
			_reportingService.Event("Clocked in From Job");
			_viewParams.TaskSelected(selectedTask);
		}

		/// <summary>
		/// Fetches task items for the job on the thread pool and keeps only those in the All
		/// section. A TaskId from the view params wins if it is among them. Otherwise a single
		/// remaining task is chosen automatically. For example, TaskId 7 missing with two tasks
		/// left opens the picker.
		/// </summary>
		private async Task ClockInAsync()
		{
			View?.ShowLoading(null);

			var taskItems = await Task.Run(async () => await _pickerHelper.GetTaskItems(_serverJob, true));
			// No task items at all means there is nothing to clock in to or switch to, so an error
			// is shown and the flow stops.
			if (taskItems.IsNullOrEmpty())
			{
				View?.OnError(LocalizedStrings.NoTasksAvilableToClockInOrSwitchTo);
				View?.HideLoading();
				return;
			}

			var filteredTaskItems = taskItems.Where(t => t.SectionType == PickerSectionType.All);
			TaskCode selectedTask = null;

			if (_viewParams.TaskId.HasValue)
			{
				var selectedTaskItem = filteredTaskItems.FirstOrDefault(a => a.Task.TaskId == _viewParams.TaskId.Value);
				if (selectedTaskItem != null)
					selectedTask = selectedTaskItem.Task;
			}
			if (selectedTask == null && filteredTaskItems.Count() == 1)
				selectedTask = filteredTaskItems.ElementAt(0).Task;

			if (selectedTask != null)
			{
				OnTaskSelected(selectedTask);
			}
			else
			{
				// The picker gets a reload callback that repeats the same task query and a refresh
				// callback that syncs tasks. A pick goes through OnTaskSelected like an automatic
				// choice.
				TaskPickerParams taskPickerParams = new TaskPickerParams(
					async () => await Task.Run(async () => await _pickerHelper.GetTaskItems(_serverJob, true)),
					taskItem =>
					{
						OnTaskSelected(taskItem.Task);
					},
					null,
					async () => await _synchronizer.SyncTasks());

				View?.ShowTaskPicker(taskPickerParams);
			}
			// Loading is hidden once the task is handed off or the picker is shown. The picker's
			// own work happens after this.
			View?.HideLoading();
		}

		private void OnLocationSelected(GeocodeResult location)
		{
			_selectedLocation = location;
		}

		private void OnCustomerTapped(object obj)
		{
			// Taps are ignored when this screen was opened from customer details, which avoids
			// stacking another customer details screen.
			if (!_viewParams.IsPushedFromCustomerDetails)
			{
				// This will set Default selected Tab to Job in Customer Deatils screen
				_communicationTabService.SetCurrentTab(0);
				var viewParams = new CustomerDetailsViewParam(_serverJob.CustomerId.Value, _serverJob.LocalCustomerId);
				View?.ShowCustomerDetials(viewParams);
			}
		}

		private void OnCreateQuoteTapped(object obj)
		{
			if (_networkStatus.GetInternetReachability())
			{
				// If Job does not have Customer then open Customer picker to create new quote else open Add/edit quote.
				View?.ShowLoading(null);
				// A quote needs both a server and a local customer id. If either is missing, the
				// user first picks a customer through the picker, and OnCustomerSelected continues
				// the flow.
				if (!_serverJob.CustomerId.HasValue || !_serverJob.LocalCustomerId.HasValue)
				{
					var customerPickerParams = new CustomerPickerParam(
					   async () => await _pickerHelper.GetCustomerItems(true, PickerType.CustomerPicker),
 					   async (CustomerPickerItem item) => await OnCustomerSelected(item),
					   null,
					   async () => await _synchronizer.SyncCustomers(),
					   true,
					   _employeeService.User.Permissions.EditCustomers);

					View?.PresentCustomerPicker(customerPickerParams);
				}
				else
				{
					// Builds a reset quote tied to the job's customer and to this job's id. The
					// second constructor flag is false here and true in OnCustomerSelected, where
					// the job was just saved with a new customer.
					var newQuote = new Quote();
					newQuote.Reset();
					newQuote.Customer = _serverJob.Customer;
					newQuote.CustomerId = _serverJob.Customer.CustomerId;
					newQuote.LocalCustomerId = _serverJob.Customer.Id;
					newQuote.JobList.Add(_serverJob.JobId);
					
					var viewParam = new QuoteAddEditViewParam(newQuote, false, true);
					var view = _viewFactory.GetView<IQuoteAddEditView>(viewParam);
					View.NavigateToView(view, "quote_add_edit", LocalizedStrings.CreateQuote);
				}
				View?.HideLoading();
			}
			else
			{
				View?.ShowWarning(LocalizedStrings.NetworkConnectionRequired, LocalizedStrings.ANetworkConnectionIsRequiredToCreateQuote);
			}
		}

		/// <summary>
		/// When the job has no server customer id, the picked customer is looked up locally by its
		/// server id and assigned to both the quote and _serverJob, and the job id is added to the
		/// quote. The job is then saved to the server, and only on success does the quote editor
		/// open. A failed save shows a warning.
		/// </summary>
		private async Task OnCustomerSelected(CustomerPickerItem customerPickerItem)
		{
			var newQuote = new Quote();
			newQuote.Reset();
			if (!_serverJob.CustomerId.HasValue)
			{
				var selectedCustomer = _customerService.GetCustomerByServerId(customerPickerItem.Customer.CustomerId.Value);
				if (selectedCustomer != null)
				{
					newQuote.Customer = selectedCustomer;
					newQuote.CustomerId = selectedCustomer.CustomerId;
					newQuote.LocalCustomerId = selectedCustomer.Id;
					_serverJob.LocalCustomerId = selectedCustomer.Id;
					_serverJob.CustomerId = selectedCustomer.CustomerId;
					_serverJob.Customer = selectedCustomer;
					newQuote.JobList.Add(_serverJob.JobId);
				}
			}

			if (await _jobService.SaveJobInServer(_serverJob))
			{
				var viewParams = new QuoteAddEditViewParam(newQuote, true, true);
				var view = _viewFactory.GetView<IQuoteAddEditView>(viewParams);
				View?.NavigateToView(view, "quote_add_edit", LocalizedStrings.CreateQuote);
			}
			else
			{
				View?.ShowWarning(LocalizedStrings.Warning, LocalizedStrings.CannotSaveJobSomethingWentWrong);
			}
		}
	}
}
