/*
 * Drives the time-tracking container screen: it decides whether to show the clock-in or time-clock
 * view from employee state events, walks the user through job and task choice to a clock-in, and
 * shows GPS priming, network/location-off and sync indicators. OnViewAppeared subscribes the
 * view's button streams and the service streams, and the handlers then share state through fields.
 * _job and _task carry the selection from the pickers into ClockIn. _currentEmployeeState decides
 * between a fresh clock-in and a switch. _syncing and _cnt let the sync indicator be rebuilt when
 * the view appears again.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using VelraNia.Locale;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.Domains;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.Services.TimeOff;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.JobAndCustomerSearch;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.TimeTracking.ClockIn;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;
using VelraNia.Mobile.UI.TimeTracking.LocationOff;
using VelraNia.Mobile.UI.TimeTracking.Permissions;
using VelraNia.Mobile.UI.TimeTracking.TaskPicker;
using VelraNia.Mobile.UI.TimeTracking.TimeClock;
using VelraNia.Mobile.UI.TimeTracking.TimeContainer.View;
using VelraNia.Mobile.UI.TimeTracking.Models;
using Timer = System.Timers.Timer;

namespace VelraNia.Mobile.UI.TimeTracking.TimeContainer
{
    /// <summary>
    /// Lives across view appearances. Subscriptions made in OnViewAppeared are disposed first on
    /// each re-subscribe, so repeated appearances never stack duplicate handlers.
    /// </summary>
    public class TimeContainerViewDriver : ViewDriver<ITimeContainerView>
    {
        #region Constants

        /// <summary>
        /// Length in milliseconds (30 seconds) of the GPS priming window before the retry state is
        /// shown.
        /// </summary>
        private const int GpsTimerValue = 30000;
        
        #endregion
        
        #region Fields

        /// <summary>
        /// Created only when a QueueCompleted event starts its 2-second hide delay.
        /// ShowSyncViewWithSyncing and OnViewCompleted cancel it so that delay never hides a newer
        /// sync indicator.
        /// </summary>
        private CancellationTokenSource? _cancelToken;
        /// <summary>
        /// Single mutable object holding both banner flags. Location and network handlers each set
        /// their own flag, and ShowNetworkLocationOffView combines them.
        /// </summary>
        private readonly NetworkLocationOffViewParams _networkLocationOffViewParams;
        /// <summary>
        /// Valid fixes counted during the current priming run. It resets to 0 each time priming
        /// starts.
        /// </summary>
        private int _locationsFound;
        private Timer? _gpsPrimerTimer;
        /// <summary>
        /// True while priming is running or a retry was requested. PrimeGps uses it to decide
        /// whether a good last location should still play the success animation.
        /// </summary>
        private bool _obtainingGps;
        /// <summary>
        /// The job and task chosen so far in the picker flow; ClockIn reads both, so they must be
        /// set before it runs.
        /// </summary>
        private Job? _job;
        private TaskCode? _task;
        /// <summary>
        /// Last state received for the signed-in employee; it picks between the clock-in and switch
        /// paths in ClockIn.
        /// </summary>
        private EmployeeState? _currentEmployeeState;
        /// <summary>
        /// Set once an announcement is shown and never cleared here, so each driver instance shows
        /// at most one announcement.
        /// </summary>
        private bool _hasShownAnnoucement;
        private IDisposable? _searchPressed;
        private IDisposable? _onJobSelected;
        private IDisposable? _onTaskSelected;
        private IDisposable? _onLocationSettingsStatus;
        private IDisposable? _syncQueueSub;
        private IDisposable? _onLocationOffPressed;
        private IDisposable? _timeClockSub;
        private IDisposable? _syncBtnTpdSub;
        private IDisposable? _networkSubcription;
        private IDisposable? _timelineTapped;
        private IDisposable? _locationObs;
        private IDisposable? _gpsPrimerRetryBtnTapObs;
        private IDisposable? _timeClockViewReady;

        #endregion
        
        #region Properties

        private readonly ITimeClock _timeClock;
        private readonly Func<User> _getUser;
        private readonly ISynchronizer _synchronizer;
        private readonly IJobService _jobService;
        private readonly ITaskService _taskService;
        private readonly IReportingService _reportingService;
        private readonly ILocationService _locationService;
        private readonly IPickerHelper _pickerHelper;
        private readonly INetworkMonitor _networkMonitor;
        private readonly IAttestationHelper _attestationHelper;
        private readonly IRecentActivityService _recentActivityService;
        private readonly IAnnouncementService _announcementService;

        /// <summary>
        /// True from a clock-in or clock-out until the sync queue reports pending events or
        /// completes. While it's set, network changes leave the sync button hidden.
        /// </summary>
        private bool _syncing;
        /// <summary>
        /// Number of clock events in the last sync queue event, kept so OnViewAppeared can rebuild
        /// the unsynced label.
        /// </summary>
        private int _cnt;
        /// <summary>
        /// Controls whether ClockIn shows a loading dialog. The one-job path and the switch path
        /// turn it off, and showing the task picker turns it back on.
        /// </summary>
        private bool _showLoading = true;
        
        #endregion
        
        #region Constructor

        public TimeContainerViewDriver(
            ITimeContainerView view,
            ITimeClock timeClock,
            Func<User> getUser,
            IReportingService reportingService,
            ILocationService locationService,
            IJobService jobService,
            ITaskService taskService,
            ISynchronizer synchronizer,
            IPickerHelper pickerHelper,
            INetworkMonitor networkMonitor,
            IAttestationHelper attestationHelper,
            IRecentActivityService recentActivityService,
            IAnnouncementService announcementService)
        {
            _timeClock = timeClock;
            _getUser = getUser;
            _synchronizer = synchronizer;
            _reportingService = reportingService;
            _locationService = locationService;
            _jobService = jobService;
            _taskService = taskService;
            _pickerHelper = pickerHelper;
            _networkMonitor = networkMonitor;
            _attestationHelper = attestationHelper;
            _recentActivityService = recentActivityService;
            _announcementService = announcementService;

            // Both banners start hidden. SetDefaultView and the network handler fill the flags in
            // later.
            _networkLocationOffViewParams = new NetworkLocationOffViewParams
            {
                ShowLocationOffView = false,
                ShowOfflineView = false,
                TapLocationOffAction = null
            };
            // Called last, after every dependency field is assigned.
            SetView(view);
        }
        
        #endregion
        
        #region OnView
        
        protected override void OnViewAppeared(ITimeContainerView? view)
        {
            // Each subscription below is disposed before it is replaced, so a second appearance
            // doesn't leave two live handlers.
            _gpsPrimerRetryBtnTapObs?.Dispose();
            _gpsPrimerRetryBtnTapObs = view.GpsPrimerRetryBtnTapped.Subscribe(async _ => await OnGpsPrimerRetryTapped());
            _timelineTapped?.Dispose();
            _timelineTapped = view.TimelineBtnTapped.Subscribe(OnTimelineTapped);
            _searchPressed?.Dispose();
            _searchPressed = view.SearchPressed.Subscribe(OnSearchPressed);
            _syncBtnTpdSub?.Dispose();
            _syncBtnTpdSub = view.SyncBtnTapped.Subscribe(async obj => await OnSyncBtnTapped(obj));
            _syncQueueSub?.Dispose();
            // The synchronizer's sync queue event state is reset just before subscribing. The
            // context event state is reset the same way further down.
            _synchronizer.ResetSyncQueueEventState();
            _syncQueueSub = _synchronizer.SyncQueueEvent.Subscribe(async evt => await OnClockeventSyncQueueChanged(evt));
            _onJobSelected?.Dispose();
            _onJobSelected = view.OnJobSelected.Subscribe(async j => await OnJobSelected(j));
            _onTaskSelected?.Dispose();
            _onTaskSelected = view.OnTaskSelected.Subscribe(async t => await OnTaskSelected(t));
            _onLocationOffPressed?.Dispose();
            _onLocationOffPressed = view.OnLocationOffPressed.Subscribe(OnLocationOffViewPressed);
            _timeClockSub?.Dispose();
            _timeClock.ResetContextEventState();
            _timeClockSub = _timeClock.ContextEvent.Subscribe(OnEmployeeStateChanged);
            _onLocationSettingsStatus?.Dispose();
            _onLocationSettingsStatus = _locationService.Enabled.Subscribe(async settings => await OnLocationSettingsStatus(settings));
            _networkSubcription?.Dispose();
            _networkSubcription = _networkMonitor.Subscribe(OnNetworkChanged);
            // Sets the location-off flag from the current settings before any settings event
            // arrives.
            SetDefaultView();
            // _syncing and _cnt outlive the view, so the indicator is restored here. For example,
            // _cnt of 1 shows "1" plus the singular UnsyncedTime text, and 4 uses the plural.
            if (_syncing)
            {
                View?.ShowSyncIndicatorView(true);
                View?.PushSyncIndicatorView(SyncStatus.Syncing, LocalizedStrings.Syncing);
            }
            else if (_cnt >= 1)
            {
                var unsynced = _cnt == 1 ? LocalizedStrings.UnsyncedTime : LocalizedStrings.UnsyncedTimes;
                View?.ShowSyncIndicatorView(true);
                View?.PushSyncIndicatorView(SyncStatus.Unsynced, $"{_cnt} {unsynced}");
            }
        }

        /// <summary>
        /// Final teardown: removes the subscriptions not already dropped on disappearance, stops
        /// the priming timer and cancels any pending indicator-hide delay.
        /// </summary>
        protected override void OnViewCompleted()
        {
            _gpsPrimerRetryBtnTapObs?.Dispose();
            _gpsPrimerRetryBtnTapObs = null;
            _timelineTapped?.Dispose();
            _timelineTapped = null;
            _searchPressed?.Dispose();
            _searchPressed = null;
            _syncQueueSub?.Dispose();
            _syncQueueSub = null;
            _onJobSelected?.Dispose();
            _onJobSelected = null;
            _onTaskSelected?.Dispose();
            _onTaskSelected = null;
            _onLocationOffPressed?.Dispose();
            _onLocationOffPressed = null;
            _gpsPrimerTimer?.Stop();
            _gpsPrimerTimer?.Dispose();
            _locationObs?.Dispose();
            _locationObs = null;
            _timeClockViewReady?.Dispose();
            _timeClockViewReady = null;
            if (_cancelToken != null)
            {
                _cancelToken.Cancel();
                _cancelToken?.Dispose();
                _cancelToken = null;
            }
        }
        
        /// <summary>
        /// Drops only the settings, time-clock, sync-button and network subscriptions. The
        /// remaining ones stay until OnViewCompleted or the next OnViewAppeared replaces them.
        /// </summary>
        protected override void OnViewDisappeared(ITimeContainerView? view)
        {
            _onLocationSettingsStatus?.Dispose();
            _onLocationSettingsStatus = null;
            _timeClockSub?.Dispose();
            _timeClockSub = null;            
            _syncBtnTpdSub?.Dispose();
            _syncBtnTpdSub = null;
            _networkSubcription?.Dispose();
            _networkSubcription = null;
        }

        #endregion
        
        #region Helpers
        
        /// <summary>
        /// Puts the primer back in its in-progress state and starts priming again. PrimeGps then
        /// either restarts the timer and location subscription, or plays the success sequence
        /// because _obtainingGps is true.
        /// </summary>
        private async Task OnGpsPrimerRetryTapped()
        {
            View?.ToggleGpsPrimerViews(true, false, false);
            _obtainingGps = true;
            await PrimeGps();
        }

        /// <summary>
        /// Runs only when no state is known yet or the employee is clocked out. A clocked-in
        /// employee never sees the primer.
        /// </summary>
        private async Task PrimeGps()
        {
            if (_currentEmployeeState == null || _currentEmployeeState is ClockedOutState)
            {
                var location = await Task.Run(async () => await _locationService.GetLastLocation());
                // Priming is needed when there is no last location, or when it reports BadHardware
                // and is more than 5 minutes old. For example, a BadHardware fix from 10 minutes
                // ago starts priming, while one from 2 minutes ago does not.
                if (location == null || (location.Status == GpsTrakLocation.LocationStatus.BadHardware && location.TimeStamp.ToLocalTime() < DateTime.Now.AddMinutes(-5)))
                {
                    View?.ShowGpsPrimerContainer(true);
                    View?.ToggleGpsPrimerViews(true, false, false);
                    _obtainingGps = true;
                    // Priming needs 3 fresh valid fixes, counted by OnLocationUpdated, before the
                    // 30-second timer fires.
                    _locationsFound = 0;
                    
                    _locationObs?.Dispose();
                    // Any earlier location subscription and timer are disposed before new ones are
                    // made, so only one priming run counts fixes at a time.
                    _locationObs = _locationService.Locations.Subscribe(async location => await OnLocationUpdated(location));
                    _gpsPrimerTimer?.Dispose();
                    // AutoReset false makes the timer fire once. If 3 valid fixes arrive first,
                    // OnLocationUpdated stops it.
                    _gpsPrimerTimer = new Timer(GpsTimerValue)
                    {
                        AutoReset = false
                    };
                    _gpsPrimerTimer.Elapsed += GpsPrimerTimerElapsed;
                    _gpsPrimerTimer.Start();
                }
                else if (_obtainingGps)
                {
                    await GpsPrimeSuccesful();
                }
            }
        }

        /// <summary>
        /// Timeout path: stops counting fixes and switches the primer to the state offering the
        /// retry button.
        /// </summary>
        private void GpsPrimerTimerElapsed(object sender, ElapsedEventArgs e)
        {
            _locationObs?.Dispose();
            _locationObs = null;
            View?.ToggleGpsPrimerViews(false, true, false);
        }

        private async Task OnLocationUpdated(GpsTrakLocation location)
        {
            // Fixes without valid coordinates are ignored and don't count toward the 3.
            if (location.HasValidCoordinates)
            {
                _locationsFound++;

                // On the third valid fix the timer and subscription are torn down before the
                // success sequence, so the timeout can't flip the view afterwards.
                if (_locationsFound >= 3)
                {
                    _gpsPrimerTimer?.Stop();
                    _gpsPrimerTimer?.Dispose();
                    _locationObs?.Dispose();
                    _locationObs = null;
                    
                    await GpsPrimeSuccesful();
                }
            }
        }

        /// <summary>
        /// Waits 1 s, shows the success state, waits 2 s more, then hides the container.
        /// _obtainingGps is cleared only at the end, about 3 s after the call.
        /// </summary>
        private async Task GpsPrimeSuccesful()
        {
            await Task.Delay(1000);
            View?.ToggleGpsPrimerViews(false, false, true);
            await Task.Delay(2000);
            View?.ShowGpsPrimerContainer(false);
            _obtainingGps = false;
        }
        
        /// <summary>
        /// The location-off banner shows when settings are off or permission is missing. Priming
        /// runs only when both are in place; otherwise any running fix subscription is dropped and
        /// the primer hidden.
        /// </summary>
        private async Task OnLocationSettingsStatus(bool isLocationSettingsEnabled)
        {
            _networkLocationOffViewParams.ShowLocationOffView = !isLocationSettingsEnabled || !_locationService.Permitted;
            ShowNetworkLocationOffView();
            
            if (isLocationSettingsEnabled && _locationService.Permitted)
            {
                await PrimeGps();
            }
            else
            {
                _locationObs?.Dispose();
                _locationObs = null;
                View.ShowGpsPrimerContainer(false);
            }
        }
        
        /// <summary>
        /// Takes the current enabled/permitted snapshot instead of waiting for the Enabled stream.
        /// </summary>
        private void SetDefaultView()
        {
            _networkLocationOffViewParams.ShowLocationOffView = !_locationService.CurrentlyEnabled || !_locationService.Permitted;
            ShowNetworkLocationOffView();  
        }

        /// <summary>
        /// The offline flag follows the connection. While a sync is running the button stays
        /// hidden, so a reconnect doesn't show it mid-sync.
        /// </summary>
        private void OnNetworkChanged(NetworkStatus networkStatus)
        {
            _networkLocationOffViewParams.ShowOfflineView = !networkStatus.HasConnection;
            if (!_syncing)
            {
                View.ShowSyncBtn(networkStatus.HasConnection); 
            }
            ShowNetworkLocationOffView();
        }

        /// <summary>
        /// The banner is visible if either the location-off or the offline flag is set. Parameters
        /// are pushed only when it is shown, so the view receives the current flags each time.
        /// </summary>
        private void ShowNetworkLocationOffView()
        {
            var shouldShowNetworkLocationOffView = _networkLocationOffViewParams.ShowLocationOffView || 
                                              _networkLocationOffViewParams.ShowOfflineView;
            View.ShowNetworkLocationOffView(shouldShowNetworkLocationOffView);
            if (shouldShowNetworkLocationOffView)
            {
                View.PushNetworkLocationOffView(_networkLocationOffViewParams);
            }
        }

        /// <summary>
        /// Does nothing unless the user is an AuthenticatedUser.
        /// </summary>
        private void OnLocationOffViewPressed(object sender)
        {
            if (_getUser.Invoke() is not AuthenticatedUser user)
            {
                return;
            }
            
            var permissionDetailsParams = new PermissionDetailsParams
            {
                OnPermissionAction = granted =>
                {
                    if (granted && !_locationService.CurrentlyEnabled)
                    {
                        View?.ShowLocationSettingsDialog(LocalizedStrings.LocationRequired,
                            LocalizedStrings
                                .LocationServicesMustBeEnabledPleaseEnableTheHighAccuracyModeInYourLocationSettings,
                            LocalizedStrings.ViewSettings, LocalizedStrings.Cancel);
                    }
                },
                ShowBackButton = true,
                IsGPSTrakEnabled = user.Permissions.GpsTrakEnabled,
                IsLocationRequired = user.Permissions.LocationServicesRequired
            };

            // Mandatory versus optional follows the user's LocationServicesRequired permission.
            if (user.Permissions.LocationServicesRequired)
            {
                permissionDetailsParams.PermissionType = PermissionType.LocationMandatory;
            }
            else
            {
                permissionDetailsParams.PermissionType = PermissionType.LocationOptional;
            }
            
            View.PushPermissionPrimer(permissionDetailsParams);
        }
        
        /// <summary>
        /// Given to the clock-in view. Unlike the location-off banner's primer, its result
        /// continues into the clock-in flow through OnPermissionResult.
        /// </summary>
        private void OnShowPermissionPrimer(PermissionType permissionType)
        {
            if (_getUser.Invoke() is AuthenticatedUser user)
            {
                var permissionDetailsParams = new PermissionDetailsParams
                {
                    PermissionType = permissionType,
                    OnPermissionAction = async result => await OnPermissionResult(result),
                    ShowBackButton = true,
                    IsGPSTrakEnabled = user.Permissions.GpsTrakEnabled,
                    IsLocationRequired = user.Permissions.LocationServicesRequired
                };
                View.PushPermissionPrimer(permissionDetailsParams);
            }
        }

        /// <summary>
        /// Stops when there is no authenticated user or no permissions object.
        /// </summary>
        private async Task OnPermissionResult(bool result)
        {
            if (_getUser.Invoke() is not AuthenticatedUser user || !user.IsAuthenticated || user.Permissions == null)
            {
                return;
            }

            // When location is required, a denied result stops the flow and disabled services show
            // the settings dialog. Only granted-and-enabled goes on to clock in.
            if (user.Permissions.LocationServicesRequired)
            {
                if (!result)
                {
                    return;
                }

                if (!_locationService.CurrentlyEnabled)
                {
                    View.ShowLocationSettingsDialog(LocalizedStrings.LocationRequired,
                        LocalizedStrings
                            .LocationServicesMustBeEnabledPleaseEnableTheHighAccuracyModeInYourLocationSettings,
                        LocalizedStrings.ViewSettings, LocalizedStrings.Cancel);
                    return;
                }

                await OnClockInAsync();
                return;
            }

            // When location is optional, clock-in continues whatever the permission result was.
            await OnClockInAsync();
        }
        
        /// <summary>
        /// Used only as ProceedToJobDetails in the ClockEventEmployeeState branch of
        /// SetupTimeClockView. The job shown is the one on the current clock event.
        /// </summary>
        private void OnShowJobDetails()
        {
            var employeeState = _currentEmployeeState as ClockEventEmployeeState;
            if (employeeState.ClockEvent.Job == null)
            {
                View.OnError(LocalizedStrings.SorryButThisJobIsNoLongerAvailablePleaseContactYourSystemAdministrator);
                return;
            }
            
            var jobDetailsViewParams = new JobDetailsViewParams(employeeState.ClockEvent.Job)
            {
                TaskSelected = async t =>
                {
                    _job = employeeState.ClockEvent.Job;
                    _task = t;
                    await ClockIn();
                }
            };
            View.PushJobDetails(jobDetailsViewParams);
        }

        /// <summary>
        /// Ignores events that have no context or no entry for the signed-in employee's id.
        /// </summary>
        private async void OnEmployeeStateChanged(ContextEventPackage contextEvent)
        {
            if (_getUser.Invoke() is not AuthenticatedUser user || contextEvent?.Context == null || contextEvent.Context[user.EmployeeId] == null)
            {
                return;
            }

            var state = contextEvent.Context[user.EmployeeId];
            SetupTimeClockView(state);
            // Announcement information is fetched after the view is set up. The
            // _hasShownAnnoucement flag limits it to one showing.
            await _announcementService.GetAnnouncementInformation();
            if (_announcementService.ShouldViewAnnouncement() && !_hasShownAnnoucement)
            {
                _hasShownAnnoucement = true;
                View?.ShowAnnouncement();
            }
        }

        private void SetupTimeClockView(EmployeeState newState)
        {
            // True on the first state, or on a move from clocked-out to clocked-in. For example,
            // switching tasks while clocked in gives ClockEvent to ClockEvent, which is false, so
            // the time-clock view is not pushed again.
            var stateChanged = _currentEmployeeState == null ||
                               _currentEmployeeState.IsClockedOut() && newState.IsClockedIn();
            // Stored before the switch, so state types with no case here are still recorded.
            _currentEmployeeState = newState;

            Action proceedToHelpView = () => { View?.PushHelpView(); };

            switch (newState)
            {
                case ClockEventEmployeeState _:
                {
                    var timeClockViewParams = new TimeClockViewParams
                    {
                        TimelineBtnTapped = () => { View?.PushTimeLineView(); },
                        ProceedToJobDetails = OnShowJobDetails,
                        ProceedToJobPicker = async () => await OnClockInAsync(),
                        ClockOutTapped = ShowSyncViewWithSyncing,
                        ProceedToHelpView = proceedToHelpView
                    };
                    // The time-clock view and the loading dismissal happen only on a real
                    // transition into the clocked-in state.
                    if (stateChanged)
                    {
                        View?.PushTimeClockView(timeClockViewParams);
                        View?.HideLoading();
                    }

                    break;
                }
                case ClockedOutState _:
                {
                    var clockInViewParams = new ClockInViewParams()
                    {
                        TimelineBtnTapped = () => { View?.PushTimeLineView(); },
                        ProceedToJobPicker = async () => await OnClockInAsync(),
                        ShowPermissionPrimer = OnShowPermissionPrimer,
                        ProceedToHelpView = proceedToHelpView
                    };
                    // Unlike the time-clock branch, the clock-in view is pushed on every
                    // clocked-out event.
                    View?.PushClockInView(clockInViewParams);
                    break;
                }
            }
        }

        /// <summary>
        /// One job skips the job picker. _job is already set by OnlyOneJob, and loading is turned
        /// off before the task step. With several jobs, the picker's choice returns through
        /// OnJobSelected.
        /// </summary>
        private async Task OnClockInAsync()
        {
            var hasOnlyOneJob = await OnlyOneJob();
            if (hasOnlyOneJob)
            {
                _showLoading = false;
                await HandleTaskPicker(false);
            }
            else
            {
                View?.PushJobPickerView();
            }
        }
        
        private void OnTimelineTapped(object obj)
        {
            View?.PushTimeLineView();
        }

        /// <summary>
        /// moreThanOneJob is true only when coming from the job picker. In that case the navigation
        /// stack is popped to root before clocking in on a single task.
        /// </summary>
        private async Task HandleTaskPicker(bool moreThanOneJob)
        {
            var hasOnlyOneTask = await OnlyOneTask();
            if (hasOnlyOneTask)
            {
                if (moreThanOneJob)
                {
                    View?.PopToRoot();
                }
                await ClockIn();
            } 
            else
            {
                // The loading dialog is turned back on when the user has to pick a task. Picker
                // items come from _pickerHelper for the current _job, and refresh runs SyncTasks.
                _showLoading = true;
                var taskPickerParams = new TaskPickerParams(async () => await _pickerHelper.GetTaskItems(_job, true), 
                async pickerItem =>
                {
                    _task = pickerItem.Task;
                    View.PopToRoot();
                    await ClockIn();
                }, null, 
                async () => await _synchronizer.SyncTasks(), 
                string.Empty, 
                PickerType.TaskPicker);
                View?.PushTaskPickerView(taskPickerParams);
            }
        }

        /// <summary>
        /// A non-null result from GetOnlyOneJob counts as exactly one job and becomes _job. An
        /// exception is reported and shown, and the method returns false, so the job picker
        /// appears.
        /// </summary>
        private async Task<bool> OnlyOneJob()
        {
            try
            {
                var result = await Task.Run(async () => await _jobService.GetOnlyOneJob(_getUser.Invoke().EmployeeId));
                if (result != null)
                {
                    _job = result;
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                View?.OnError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Any non-empty result from EmployeesHaveAccessToXTasks (called with 1) counts as a single
        /// task, and its first item becomes _task. Null, empty or an exception leads to the task
        /// picker.
        /// </summary>
        private async Task<bool> OnlyOneTask()
        {
            try
            {
                var tasks = await Task.Run(async () =>
                    await _taskService.EmployeesHaveAccessToXTasks(_job, new[] {_getUser.Invoke().EmployeeId}, 1));
                if (tasks != null && tasks.Count() != 0)
                {
                    _task = tasks.FirstOrDefault();
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                View?.OnError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Selection from the job picker, so HandleTaskPicker pops to root if it can clock in
        /// straight away.
        /// </summary>
        private async Task OnJobSelected(Job job)
        {
            _job = job;
            await HandleTaskPicker(true);
        }

        private async Task OnTaskSelected(TaskCode task)
        {
            _task = task;
            await ClockIn();
        }

        /// <summary>
        /// Clocks in, or switches when already clocked in, with the current _job and _task.
        /// </summary>
        private async Task ClockIn()
        {
            var isDialogShown = false;
            try
            {
                var shouldPopToRoot = true;
                // Switch path: the loading dialog is skipped, and an identical job and task is
                // rejected with a warning before any attestation.
                if (_currentEmployeeState is ClockEventEmployeeState clockEventEmployeeState)
                {
                    _showLoading = false;
                    if (clockEventEmployeeState.ClockEvent.JobId == _job.JobId &&
                        clockEventEmployeeState.ClockEvent.TaskId == _task.TaskId)
                    {
                        View.ShowWarning(LocalizedStrings.SwitchJobOrTask,
                            LocalizedStrings
                                .YouAreAlreadyClockedInToTheSelectedJobAndTaskPleaseSelectADifferentJobOrTaskAfterPressingTheButtonToSwitch);
                        return;
                    }

                    // If GetResponsesForSwitch returns false, one view is popped and the switch
                    // stops. Otherwise the stack is popped to root here, and the later pop is
                    // skipped.
                    var showedExpansion = await _attestationHelper.GetResponsesForSwitch(
                        clockEventEmployeeState.ClockEvent,
                        _job.JobId);
                    if (!showedExpansion)
                    {
                        View?.PopView();
                        return;
                    }

                    View?.PopToRoot();
                    shouldPopToRoot = false;
                }

                if (_showLoading)
                {
                    View.ShowLoading(LocalizedStrings.LoadingDotDotDot);
                    isDialogShown = true;
                }
                 
                // The sync indicator is marked syncing before the clock-in call. It is cleared
                // later by a sync queue event.
                ShowSyncViewWithSyncing();
                await _timeClock.ClockIn(_getUser.Invoke().EmployeeId, _job, _task, CSClockEventType.Mobile);
                if (isDialogShown)
                {
                    View?.HideLoading();
                }

                if (shouldPopToRoot)
                {
                    View?.PopToRoot();
                }
            }
            catch (Exception ex)
            {
                if (isDialogShown)
                {
                    View?.HideLoading();
                }
                View?.OnError(ex.Message);
            }
        }

        /// <summary>
        /// Opens job/customer search. A picked job opens its details, where choosing a task clocks
        /// in with that job. Both choices are recorded as recently viewed.
        /// </summary>
        private void OnSearchPressed(object sender)
        {
            var jobCustomerSearchParam = new JobCustomerContainerViewParam(async selectedJob =>
                {
                    View.PushJobDetails(new JobDetailsViewParams(selectedJob)
                    {
                        TaskSelected = async selectedTask => await ClockIn(selectedTask, selectedJob)
                    });
                    await Task.Run(async () => await _recentActivityService.SetRecentlyViewed(
                        RecentActivityAssociationType.Job, new[] {selectedJob.JobId}));
                },
                selectedCustomer =>
                {
                    var customerDetailsParam = new CustomerDetailsViewParam(selectedCustomer.CustomerId, selectedCustomer.Id);
                    View.PushCustomerDetailsView(customerDetailsParam);
                    _recentActivityService.SetRecentlyViewed(RecentActivityAssociationType.Customer,
                        new []{selectedCustomer.Id});
                });
            View.PushJobCustomerContainerView(jobCustomerSearchParam);
        }

        /// <summary>
        /// Cancelling the token stops a pending QueueCompleted hide delay, so an earlier "success"
        /// can't hide this new syncing indicator. The cancelled delay throws, and
        /// OnClockeventSyncQueueChanged's catch reports it.
        /// </summary>
        private void ShowSyncViewWithSyncing()
        {
            _syncing = true;
            _cancelToken?.Cancel();
            View?.ShowSyncIndicatorView(true);
            View?.PushSyncIndicatorView(SyncStatus.Syncing, LocalizedStrings.Syncing);
        }

        /// <summary>
        /// Manual sync: the view is set to syncing, then SyncAll and SyncClockEventsInProgress run
        /// in that order off the calling thread. The outcome comes back through the sync queue
        /// subscription.
        /// </summary>
        private async Task OnSyncBtnTapped(object obj)
        {
            View.ShowSyncBtn(false);
            View.ShowStatusText(LocalizedStrings.Syncing);
            View.ShowStatusimage(SyncStatus.Syncing);
            await Task.Run(async () =>
            {
                await _synchronizer.SyncAll();
                await _synchronizer.SyncClockEventsInProgress();
            });
        }

        /// <summary>
        /// Any pending clock event shows the unsynced count and ends the syncing state. For
        /// example, 2 events show "2" plus the plural text.
        /// </summary>
        private async Task OnClockeventSyncQueueChanged(SyncQueueEventPackage evt)
        {
            try
            {
                _cnt = evt.ClockEvents.Count();
                if (_cnt >= 1)
                {
                    View?.ShowSyncIndicatorView(true);
                    var unsynced = _cnt == 1 ? LocalizedStrings.UnsyncedTime : LocalizedStrings.UnsyncedTimes;
                    View?.PushSyncIndicatorView(SyncStatus.Unsynced, $"{_cnt} {unsynced}");
                    _syncing = false;
                }
                else if (evt.EventType == SyncQueueEventType.QueueCompleted)
                {
                    View?.ShowStatusText(LocalizedStrings.Success);
                    View?.ShowStatusimage(SyncStatus.Synced);
                    View?.ShowSyncBtn(false);
                    _cancelToken = new CancellationTokenSource();
                    await Task.Delay(2000, _cancelToken.Token);
                    View?.ShowSyncIndicatorView(false);
                    _syncing = false;
                }
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
            }
        }
        
        /// <summary>
        /// Used from search-opened job details: stores the picked job and task, then runs the
        /// shared ClockIn.
        /// </summary>
        private async Task ClockIn(TaskCode task, Job job)
        {
            _task = task;
            _job = job;
            await ClockIn();
        }

        #endregion
    }
}
