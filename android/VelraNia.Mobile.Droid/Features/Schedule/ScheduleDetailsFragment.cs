/*
 * Shows the details of one scheduled shift and lets the user get directions, clock in, open the
 * job's details, or edit or delete the shift. The shift arrives as JSON in the fragment arguments
 * in OnCreate, the views are looked up in OnViewCreated, and SetScheduleData fills them on every
 * resume and after an edit result. Clock-in runs through ClockIn, which may fetch the job, checks
 * location permissions and job access, then either launches the task picker or pushes
 * ScheduleDetailsClockInFragment with the task and shift serialized into its arguments. _schedule,
 * _taskCode and _taskCodeChosenInTaskPicker are shared by these paths and by the activity-result
 * callbacks registered in OnCreate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.CardView.Widget;
using AndroidX.Core.Content;
using AndroidX.Lifecycle;
using AndroidX.Activity.Result;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Scheduling;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Extensions;
using VelraNia.Mobile.UI.Models;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;
using VelraNia.Mobile.UI.TimeTracking.Permissions;
using Newtonsoft.Json;
using User = VelraNia.Mobile.Domain.Authentication.User;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using AlertDialog = Android.App.AlertDialog;
using VelraNia.Mobile.Droid.Features.JobDetails;
using VelraNia.Mobile.Droid.Features.TimeTracking;

namespace VelraNia.Mobile.Droid.Features.Schedule
{
    /// <summary>
    /// Hosted by MainActivity, whose toolbar it takes over while resumed; deleting and editing are
    /// only offered when the arguments allow editing.
    /// </summary>
    public class ScheduleDetailsFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Argument keys read in OnCreate; ScheduleKey is also used when passing the shift on to
        /// the clock-in fragment.
        /// </summary>
        public const string ScheduleKey = "SCHEDULE_KEY";
        public const string EmployeeIdKey = "EMPLOYEID_KEY";
        public const string CanEditEmployeeKey = "CAN_EDIT_EMPLOYEE_KEY";
        
        /// <summary>
        /// Read from the arguments; decides whether the delete and edit menu is shown.
        /// </summary>
        private bool _canEditEmployee;
        /// <summary>
        /// Set to true when a task is chosen in the task picker or in job details, and forwarded to
        /// the clock-in fragment; only ever set to true in this class.
        /// </summary>
        private bool _taskCodeChosenInTaskPicker;
        /// <summary>
        /// Employee the shown shift belongs to; compared with the signed-in user to decide whether
        /// clock-in is offered, and passed to the task picker.
        /// </summary>
        private int _employeeId;
        
        /// <summary>
        /// Injected properties are filled by ServiceInjector.InjectProperties in OnCreate and stay
        /// null until then.
        /// </summary>
        [Inject]
        private IScheduleService _scheduleService { get; set; }
        [Inject]
        private IReportingService _reportingService { get; set; }
        [Inject]
        private IJobService _jobService { get; set; }
        [Inject]
        private INetworkStatus _networkStatus { get; set; }
        [Inject]
        private INavigationService _navigationService { get; set; }  
        [Inject]
        private Func<User> _getUser { get; set; }
        [Inject]
        private ITaskService _taskService { get; set; }
        [Inject] 
        private IViewFactory _viewFactory { get; set; }
        [Inject]
        private INetworkMonitor _networkMonitor { get; set; }
        [Inject]
        private IEmployeeService _employeeService { get; set; }
        
        /// <summary>
        /// Task that clock-in will use; comes from the shift's TaskId in SetScheduleData, from the
        /// task picker result, or from a task chosen in job details.
        /// </summary>
        private TaskCode _taskCode;
        /// <summary>
        /// Shift being shown; replaced by an edit result or by a matching event from
        /// SchedulesChanged.
        /// </summary>
        private ScheduleEventUIModel _schedule;
        private Toolbar _toolbar;
        private TextView _jobNumber;
        private TextView _jobName;
        private TextView _taskName;
        private TextView _startAndEnd;
        private TextView _notes;
        private TextView _event_notes_icon;
        private Button _btn_clock_in;
        private Button _btn_get_directions;
        /// <summary>
        /// Registered once in OnCreate and used later by ClockIn (task picker) and the edit menu
        /// item (EditActivity).
        /// </summary>
        private ActivityResultLauncher _pickTaskActivityResultLauncher;
        private ActivityResultLauncher _editScheduleActitiyResultLauncher;
        
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Must run before anything else here, since every later lifecycle method dereferences
            // the injected services.
            ServiceInjector.InjectProperties(this);  
            
            // Without arguments the shift stays null, the employee id stays 0 and editing stays
            // disabled.
            if (Arguments != null)
            {
                var scheduleString = Arguments.GetString(ScheduleKey);
                if (!string.IsNullOrEmpty(scheduleString))
                {
                    _schedule = Newtonsoft.Json.JsonConvert.DeserializeObject<ScheduleEventUIModel>(scheduleString);
                }
                
                // Bundle.GetInt returns 0 when the key is missing, so the clock-in button would
                // then only show for a user whose EmployeeId is 0.
                _employeeId = Arguments.GetInt(EmployeeIdKey);
                _canEditEmployee = Arguments.GetBoolean(CanEditEmployeeKey);
            }

            // Both callbacks are registered here, ahead of any Launch call from the clock-in flow
            // or the edit menu item.
            _pickTaskActivityResultLauncher = ActivityResultHelper.RegisterCallback(this, OnTaskSelectedCallBack);
            _editScheduleActitiyResultLauncher = ActivityResultHelper.RegisterCallback(this, OnScheduleEditCallback);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            
            var cardView = view.FindViewById<CardView>(Resource.Id.scheduleDetails_cv);
            _jobNumber = view.FindViewById<TextView>(Resource.Id.scheduleDetails_txt_jobNumber);
            _jobName = view.FindViewById<TextView>(Resource.Id.scheduleDetails_txt_jobName);
            _taskName = view.FindViewById<TextView>(Resource.Id.scheduleDetails_txt_taskName);
            _btn_get_directions = view.FindViewById<Button>(Resource.Id.row_schedules_event_btn_get_directions);
            _btn_clock_in = view.FindViewById<Button>(Resource.Id.row_schedules_event_btn_clockin);
            _startAndEnd = view.FindViewById<TextView>(Resource.Id.scheduleDetails_txt_startAndEnd);
            _notes = view.FindViewById<TextView>(Resource.Id.scheduleDetails_txt_scheduleNotes);
            _event_notes_icon = view.FindViewById<TextView>(Resource.Id.scheduleDetails_txt_scheduleNotes_icon);
            var border = view.FindViewById<View>(Resource.Id.scheduleDetails_cv_border);
            // The toolbar belongs to the host activity, not to this fragment's layout; OnResume
            // hands it to MainActivity and OnStop restores the activity's own toolbar.
            _toolbar = Activity.FindViewById<Toolbar>(Resource.Id.main_toolbar);
            
            // Title is the start-to-end text in the user's date-time format and the subtitle a
            // relative "when" string; SetScheduleData sets both again on each resume.
            _toolbar.Title = ScheduleHelper.CreateScheduleStartEndText(_schedule, _employeeService.User.DateTimeFormat);
            _toolbar.Subtitle = _schedule.GetWhenString();

            // Border defaults to the theme's primary content color and takes the job's color only
            // when the shift has one.
            var color = new Color(ContextCompat.GetColor(Activity, Resource.Color.bgColor_primary_content));
            
            if (!string.IsNullOrEmpty(_schedule.JobColor))
            {
                color = Color.ParseColor(_schedule.JobColor);                        
            }
            
            border.SetBackgroundColor(color);

            // Opens external navigation to the shift's address; the button is only visible when
            // the shift has an address.
            _btn_get_directions.SetOnClickListener(new OnClickListener(v =>
            {
                _reportingService.Event("Get Directions selected on Schedule Shift");

                _navigationService.OpenNavigation(new NavigationParameters
                {
                    City = _schedule.City,
                    Country = _schedule.Country,
                    PostalCode = _schedule.PostalCode,
                    State = _schedule.StateProv,
                    Street = _schedule.StreetCombined
                });
            }));
            
            // ClockIn is awaited inside the click handler, so its dialogs and navigation happen
            // after each await resumes.
            _btn_clock_in.SetOnClickListener(new OnClickListener(async v =>
            {
                await ClockIn();
            }));
            
            // Tapping the card opens job details for the shift's job, preselecting the shift's
            // task.
            cardView.SetOnClickListener(new OnClickListener(v =>
            {
                (Activity as Activity)?.RunOnUiThread(() =>
                {
                    var job = _jobService.GetJob(_schedule.JobId);
                                
                    var _jobDetailParams = new JobDetailsViewParams(job, false)
                    {
                        TaskSelected = async selectedTask =>
                        {
                            _taskCode = selectedTask;
                            _schedule.TaskId = selectedTask.TaskId;
                            _taskCodeChosenInTaskPicker = true;
                            await ClockIn();
                        },
                        TaskId = _schedule.TaskId
                    };
                    
                    // The view factory builds the job details view from the params and the result
                    // is cast to the concrete fragment so it can be pushed.
                    var jobDetailsFragment = _viewFactory
                        .GetView<IJobDetailsIndexView>(_jobDetailParams) as JobDetailsIndexFragment;
                        
                    jobDetailsFragment.Arguments = new Bundle();
                    jobDetailsFragment.Arguments.PutBoolean("GoToJobDetails", true);

                    NavigationHelper.Push(jobDetailsFragment, "job_details", string.Empty, (AppCompatActivity)Activity, true);
                });
            }));
            
            // Button labels come from LocalizedStrings in code rather than from the layout.
            _btn_clock_in.Text = LocalizedStrings.ClockIn;
            _btn_get_directions.Text = LocalizedStrings.GetDirections;      
			
            _reportingService.Event("Scheduled Shift Viewed");          
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Set before the view is inflated so the options menu is only requested when editing
            // is allowed.
            HasOptionsMenu = _canEditEmployee;
            return inflater.Inflate(Resource.Layout.fragment_schedules_details, container, false);
        }
        
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            if (_canEditEmployee)
            {
                // This menu supplies the delete and edit items handled in OnOptionsItemSelected.
                inflater.Inflate(Resource.Menu.menu_task_codes, menu);
            }
            
            base.OnCreateOptionsMenu(menu, inflater);
        }

        /// <summary>
        /// Pairs with ReplaceToolbar in OnResume so the activity gets its own toolbar back when
        /// this fragment stops.
        /// </summary>
        public override void OnStop()
        {
            if (Activity is MainActivity mainActivity)
            {
                mainActivity.RestoreToolbar();
            }
            
            base.OnStop();
        }

        public override void OnPause()
        {
            base.OnPause();
            // The SchedulesChanged subscription only lives between OnResume and OnPause.
            _scheduleService.SchedulesChanged -= OnSchedulesChanged;
        }

        public override void OnResume()
        {
            base.OnResume();
            
            if (Activity is MainActivity mainActivity)
            {
                mainActivity.ReplaceToolbar(_toolbar, Resource.Drawable.ic_arrow_back, null);
                _toolbar.Visibility = ViewStates.Visible;
            }
            
            // Removing first keeps a single subscription across repeated resumes.
            _scheduleService.SchedulesChanged -= OnSchedulesChanged;
            _scheduleService.SchedulesChanged += OnSchedulesChanged;                
            
            // Refreshes every view from _schedule, picking up changes that arrived through
            // SchedulesChanged or an edit.
            SetScheduleData();
        }
        
        /// <summary>
        /// Result of the task picker, which ClockIn launches only after permissions and job access
        /// have passed, so the clock-in fragment is pushed here without repeating those checks.
        /// </summary>
        public void OnTaskSelectedCallBack(object sender, ActivityResult activityResult)
        {
            if (activityResult.ResultCode == (int)Result.Ok && activityResult.Data.Extras != null)
            {
                // A missing TaskId extra reads as 0, which is then looked up like any other id.
                var taskId = activityResult.Data.Extras.GetInt("TaskId", 0);
                
                _taskCode = _taskService.GetTaskById(taskId);
                _taskCodeChosenInTaskPicker = true;
                
                PushClockInFragment();
            }
        }
        
        /// <summary>
        /// Result of EditActivity: a JSON list of updated events whose first entry becomes the
        /// shown shift; a cancelled result, a blank string or an empty list leaves the shift
        /// unchanged.
        /// </summary>
        public void OnScheduleEditCallback(object sender, ActivityResult activityResult)
        {
            if (activityResult.ResultCode == (int)Result.Ok && activityResult.Data.Extras != null)
            {
                var updatedScheduleJson = activityResult.Data.Extras.GetString("UpdatedScheduleEvents");
                
                if (!string.IsNullOrWhiteSpace(updatedScheduleJson))
                {
                    var serviceEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<ScheduleEventUIModel>>(updatedScheduleJson);
                    
                    if (serviceEvent.IsNullOrEmpty() == false)
                    {
                        _schedule = serviceEvent.First();
                        SetScheduleData();
                    }
                }
            }
        }

        /// <summary>
        /// Handles the delete and edit items; anything else goes to the base class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.task_code_menu_delete:
                {
                    // Deleting needs a connection; without one an alert is shown and the item
                    // counts as handled.
                    if (!_networkMonitor.CurrentStatus.HasConnection)
                    {
                        Dialogs.SimpleAlert(Context, LocalizedStrings.NoNetworkAvailable,
                            LocalizedStrings.ANetworkConnectionIsRequiredToPerformThisTaskPleaseTryAgainLater).Show();
                        return true;
                    }
                    
                    // Created now but only shown once the user has confirmed a choice.
                    var progress = Dialogs.IndeterminateProgress(Context, LocalizedStrings.DeletingScheduleEventPleaseWait);
                    
                    try
                    {
                        // A repeating shift asks which part of the series to delete; a single
                        // shift gets a plain destructive confirmation.
                        if (_schedule.DoesRepeat)
                        {
                            // Runs later from the dialog's click; as an async void it catches its
                            // own exceptions, because none would reach the try around it.
                            async void OnSelected(int selection)
                            {
                                try
                                {
                                    progress.Show();
                                    
                                    switch (selection)
                                    {
                                        // Selection 1 deletes this occurrence, 2 this and the
                                        // following ones, 3 the whole recurrence series by its
                                        // recurrence id.
                                        case DeleteDialog.DeleteThisInstanceSelection:
                                            await _scheduleService.DeleteSchedule(_schedule.ScheduleEventId, _schedule.EmployeeId);
                                            break;
                                        
                                        case DeleteDialog.DeleteFollowingSelection:
                                            await _scheduleService.DeleteFollowingSchedules(_schedule.ScheduleEventId, _schedule.EmployeeId);
                                            break;
                                        
                                        case DeleteDialog.DeleteAllInSeriesSelection:
                                            await _scheduleService.DeleteScheduleSeries(_schedule.ScheduleEventRecurrenceId.Value, _schedule.EmployeeId);
                                            break;
                                    }
                                    
                                    // On success the progress is closed, a toast confirms the
                                    // deletion and the fragment is popped, since the shown shift
                                    // no longer exists.
                                    progress.Dismiss();
                                    Toast.MakeText(Context, LocalizedStrings.ScheduleDeleted, ToastLength.Long).Show();
                                    NavigationHelper.Pop();
                                }
                                catch (Exception e)
                                {
                                    _reportingService.HandledException(e);
                                    progress.Dismiss();
                                }
                            }

                            // Shows the three-choice dialog; its click handler calls OnSelected
                            // with one of the DeleteDialog constants.
                            new DeleteDialog(OnSelected).Show(Activity.SupportFragmentManager, "DEL");
                        }
                        else
                        {
                            // The confirm callback deletes just this event and, like the series
                            // path, closes the progress, confirms and pops on success.
                            Dialogs.DestructiveConfirm(Context, LocalizedStrings.DeleteSchedule,
                            LocalizedStrings.AreYouSureYouWantToDeleteThisScheduleThisActionCannotBeUndone,
                            LocalizedStrings.Delete,
                            async () => {
                               
                                try
                                {
                                    progress.Show();
                                    await _scheduleService.DeleteSchedule(_schedule.ScheduleEventId,
                                        _schedule.EmployeeId);
                                    progress.Dismiss();
                                    Toast.MakeText(Context, LocalizedStrings.ScheduleDeleted, ToastLength.Long).Show();
                                    
                                    NavigationHelper.Pop();
                                }
                                catch (Exception e1)
                                {
                                    // On failure the error is reported, the progress closed and a
                                    // generic error toast shown; the fragment stays open.
                                    _reportingService.HandledException(e1);
                                    progress.Dismiss();
                                    Toast.MakeText(Context, LocalizedStrings.WereSorryButAnErrorHasOccurred, ToastLength.Short).Show();
                                }
                        
                            }).Show();
                        }
                    }
                    catch (Exception e)
                    {
                        // Catches failures while building or showing the dialogs; the deletions
                        // themselves run later in the callbacks and are caught there.
                        progress.Dismiss();
                        _reportingService.HandledException(e);
                        Toast.MakeText(Context, LocalizedStrings.ThereWasAnErrorWhileDeletingThisEvent, ToastLength.Long).Show();
                    }

                    return true;
                }
                
                case Resource.Id.task_code_menu_edit:
                {
                    // The UI model is converted to the service model that EditActivity expects;
                    // the edited events come back through OnScheduleEditCallback.
                    var scheduleModel = _scheduleService.ConvertFromAppModel(_schedule);
                    
                    var intent = EditActivity.GetScheduleEditIntent(Context, scheduleModel);
                    _editScheduleActitiyResultLauncher.Launch(intent);
                    
                    return true;
                }
            }
            
            return base.OnOptionsItemSelected(item);
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            // Reports low memory with this fragment's name.
            _reportingService.LowMemory(nameof(ScheduleDetailsFragment));
        }

        /// <summary>
        /// Replaces the shown shift with the changed event that has the same ScheduleEventId; the
        /// views are not redrawn here and pick the change up the next time SetScheduleData runs.
        /// </summary>
        private void OnSchedulesChanged(object sender, ScheduleEventsChangedEventArgs args)
        {
            try
            {
                var updated = args.ChangedEvents.FirstOrDefault(a => a.ScheduleEventId == _schedule.ScheduleEventId);
                if (updated != null)
                {
                    _schedule = updated;
                }
            }
            catch (Exception e)
            {
                // Any exception while matching is reported and the current shift kept.
                _reportingService.HandledException(e);
            }
        }
        
        /// <summary>
        /// Binds the shift to the views and toolbar; does nothing while no shift is set.
        /// </summary>
        private void SetScheduleData()
        {
            if (_schedule == null)
            {
                return;
            }

            // Clock-in is only offered on the signed-in user's own shift: with user 42,
            // _employeeId 42 shows the button and 17 hides it.
            _btn_clock_in.Visibility = _employeeService.User.EmployeeId == _employeeId ? ViewStates.Visible : ViewStates.Gone;
            // Without a TaskId the previously set _taskCode is kept.
            if (_schedule.TaskId.HasValue)
            {
                _taskCode = _taskService.GetTaskById(_schedule.TaskId.Value);
            }
            
            _jobNumber.Text = _schedule.JobNumber;
            _jobName.Text = _schedule.JobName;
            
            // The task row is hidden when the shift has no task name.
            if (string.IsNullOrEmpty(_schedule.TaskName))
            {
                _taskName.Visibility = ViewStates.Gone;
            }
            else
            {
                _taskName.Text = _schedule.TaskName;
                _taskName.Visibility = ViewStates.Visible;
            }
            
            // Directions are only offered when the shift has an address.
            _btn_get_directions.Visibility = _schedule.HasAddress ? ViewStates.Visible : ViewStates.Gone;
            _startAndEnd.Text = _schedule.GetTimeFromNowString();
            _notes.Text = _schedule.Notes;
            
            // Notes and their icon are hidden or shown together; whitespace-only notes count as
            // none.
            if (string.IsNullOrWhiteSpace(_schedule.Notes))
            {
                _notes.Visibility = ViewStates.Gone;
                _event_notes_icon.Visibility = ViewStates.Gone;
            }
            else
            {
                _notes.Visibility = ViewStates.Visible;
                _event_notes_icon.Visibility = ViewStates.Visible;
            }

            _toolbar.Title = ScheduleHelper.CreateScheduleStartEndText(_schedule, _employeeService.User.DateTimeFormat);
            _toolbar.Subtitle = _schedule.GetWhenString();
        }

        /// <summary>
        /// Clock-in flow: fetch the job if it is missing and the device is online, then check
        /// location permissions, then job access, then pick a task or push the clock-in fragment.
        /// </summary>
        private async Task ClockIn()
        {
            AlertDialog progress = null;
            
            // The fetch only happens when the device is online and the job service asks for it,
            // handing back the loading task through the out parameter; otherwise this step is
            // skipped.
            if (_networkStatus.GetInternetReachability() && _jobService.ShouldRequestJobIfNotExists(_schedule.JobId, out var loadJobTask))
            {
                progress = Dialogs.IndeterminateProgress(Activity, LocalizedStrings.RetrievingJobInformationPleaseWait);
                progress.Show();
                
                try
                {
                    await loadJobTask;
                    progress.Dismiss();
                }
                catch (Exception e)
                {
                    _reportingService.HandledException(e);
                    progress.Dismiss();
                    // A failed fetch is reported and an error alert shown, and the method then
                    // goes on to the permission step.
                    Dialogs.ErrorAlert(Activity, LocalizedStrings.SorryButWeCouldntRetrieveTheNecessaryJobInformationToCompleteTheClockInPleaseTryAgainLater).Show();
                }
            }

            // When the user or its permissions are null, nothing further happens and no message is
            // shown.
            var user = (AuthenticatedUser)_getUser();
            
            if (user?.Permissions != null)
            {
                var permissionGranted =
                    CheckLocationPermission(user.Permissions.LocationServicesRequired, user.Permissions.GpsTrakEnabled);
                
                // Missing permissions send the user to the permission details screen instead of
                // clocking in; clock-in has to be started again afterwards.
                if (!permissionGranted)
                {
                    _reportingService.Event("Location Services Prompt at Clock In",
                        new Dictionary<string, string> { { "Type", "Schedule Shift Clock In Workflow" } });
            
                    // Asks for foreground location when clock-in location is required, otherwise
                    // for background location.
                    var permissionDetailsParams = new PermissionDetailsParams
                    {
                        PermissionType = user.Permissions.LocationServicesRequired
                            ? PermissionType.LocationPermission
                            : PermissionType.BackgroundLocationPermission,
                        ShowBackButton = false,
                        IsGPSTrakEnabled = user.Permissions.GpsTrakEnabled,
                        IsLocationRequired = user.Permissions.LocationServicesRequired
                    };
                    
                    var permissionDetailsFragment = _viewFactory.GetView<IPermissionDetailsView>(permissionDetailsParams) as PermissionDetailsIndexFragment;
                    
                    NavigationHelper.Push(permissionDetailsFragment, 
                        "permission_details",
                        LocalizedStrings.PermissionDetails, 
                        Activity as AppCompatActivity, 
                        true);
                }
                else if (await _jobService.EmployeeHasAccess(_schedule.EmployeeId, _schedule.JobId))
                {
                    // The picker opens when no task is known or TaskId is 0; a null TaskId with a
                    // known _taskCode compares unequal to 0, so that case goes straight to the
                    // clock-in fragment.
                    if (_taskCode == null || _schedule.TaskId == 0)
                    {
                        var intent =
                            TaskPickerActivity.CreateIntentForTasksByJobAndEmployee(Activity, _schedule.JobId,
                                _employeeId);
                        _pickTaskActivityResultLauncher.Launch(intent);
                    }
                    else
                    {
                        PushClockInFragment();
                    }
                }
                else
                {
                    // Shown when the job is not on the device or the employee may not clock in to
                    // it.
                    Dialogs.SimpleAlert(Activity, LocalizedStrings.JobAccessRequired,
                        LocalizedStrings
                            .SorryThisJobDoesntExistOnThisDeviceOrYouDontHaveAccessToClockInToThisJobPleaseContactYourAdministrator)
                        .Show();
                }
            }
        }

        /// <summary>
        /// Returns true when none of the needed location permissions are denied: clock-in location
        /// alone needs fine location, GPS tracking needs fine and background location, and neither
        /// flag gives an empty list.
        /// </summary>
        public bool CheckLocationPermission(bool clockInLocRequired, bool gpsTrakLocRequired)
        {
            var permissions = new List<string>();
            
            if (clockInLocRequired || gpsTrakLocRequired)
            {
                permissions.Add(Android.Manifest.Permission.AccessFineLocation);
            }

            if (gpsTrakLocRequired)
            {
                permissions.Add(Android.Manifest.Permission.AccessBackgroundLocation);
            }
            
            var deniedPermissions = Helpers.PermissionHelper.FilterForDeniedSelfCheckPermissions(Context, permissions);

            // A null or empty list of denied permissions means all required ones are granted.
            return deniedPermissions.IsNullOrEmpty();
        }

        /// <summary>
        /// Passes the chosen task and the shift as JSON, plus the picker flag, to a new clock-in
        /// fragment; a null task or shift is simply left out of the arguments.
        /// </summary>
        private void PushClockInFragment()
        {
            var args = new Bundle();

            if (_taskCode != null)
            {
                args.PutString("SelectedTask", JsonConvert.SerializeObject(_taskCode));
            }

            if (_schedule != null)
            {
                args.PutString(ScheduleKey, JsonConvert.SerializeObject(_schedule));
            }
            
            args.PutBoolean("TaskCodeChosenInTaskPicker", _taskCodeChosenInTaskPicker);

            var fragment = new ScheduleDetailsClockInFragment
            {
                Arguments = args
            };
            
            // Pushed with the localized clock-in title; the fragment reads the shift under
            // ScheduleKey and the task under "SelectedTask".
            NavigationHelper.Push(fragment, "clock_in", LocalizedStrings.ClockIn, Activity as AppCompatActivity, true);
        }
        
        protected override void Dispose(bool disposing)
        {
            // Unsubscribes again so the schedule service keeps no delegate to this fragment after
            // disposal.
            _scheduleService.SchedulesChanged -= OnSchedulesChanged;
            
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Three-choice dialog for deleting a repeating shift; each tappable block maps to one of
        /// the selection constants passed to the callback.
        /// </summary>
        private class DeleteDialog : AndroidX.Fragment.App.DialogFragment, View.IOnClickListener
        {
            public const int DeleteThisInstanceSelection = 1;
            public const int DeleteFollowingSelection = 2;
            public const int DeleteAllInSeriesSelection = 3;
            
            private readonly Action<int> _onSelected;

            private TextView _header { get; set; }
            private TextView _onlyThisInstance { get; set; }
            private TextView _onlyThisInstanceBody { get; set; }
            private TextView _allFollowing { get; set; }
            private TextView _allFollowingBody { get; set; }
            private TextView _allShifts { get; set; }
            private TextView _allShiftsBody { get; set; }
            
            /// <summary>
            /// Android recreates fragments through the parameterless constructor; a dialog built
            /// this way has no callback, so a tap only dismisses it.
            /// </summary>
            public DeleteDialog()
            {
            }
            
            public DeleteDialog(Action<int> onSelected)
            {
                _onSelected = onSelected;
            }
            
            /// <summary>
            /// Sets the localized header and option texts and makes this dialog the click listener
            /// for all three option blocks.
            /// </summary>
            public override void OnViewCreated(View view, Bundle savedInstanceState)
            {
                base.OnViewCreated(view, savedInstanceState);
                
                _header = view.FindViewById<TextView>(Resource.Id.deleteChoseSchedule_header_block_header);
                _header.Text = LocalizedStrings.DeleteSchedule;
                _onlyThisInstance = view.FindViewById<TextView>(Resource.Id.deleteChoseSchedule_header_header);
                _onlyThisInstance.Text = LocalizedStrings.OnlyThisInstance;
                _onlyThisInstanceBody = view.FindViewById<TextView>(Resource.Id.deleteChoseSchedule_header_body);
                _onlyThisInstanceBody.Text = LocalizedStrings.OtherShiftsInTheSeriesWillRemain;
                _allFollowing = view.FindViewById<TextView>(Resource.Id.deleteChoseSchedule_second_header);
                _allFollowing.Text = LocalizedStrings.AllFollowing;
                _allFollowingBody = view.FindViewById<TextView>(Resource.Id.deleteChoseSchedule_second_body);
                _allFollowingBody.Text = LocalizedStrings.ThisAndAllTheFollowingShiftsWillBeDeleted;
                _allShifts = view.FindViewById<TextView>(Resource.Id.deleteChoseSchedule_third_header);
                _allShifts.Text = LocalizedStrings.AllShiftsInSeries;
                _allShiftsBody = view.FindViewById<TextView>(Resource.Id.deleteChoseSchedule_third_body);
                _allShiftsBody.Text = LocalizedStrings.AllShiftsInTheSeriesWillBeDeleted;
                
                view.FindViewById<View>(Resource.Id.deleteChoseSchedule_second_block).SetOnClickListener(this);
                view.FindViewById<View>(Resource.Id.deleteChoseSchedule_header_block).SetOnClickListener(this);
                view.FindViewById<View>(Resource.Id.deleteChoseSchedule_third_block).SetOnClickListener(this);
            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                return inflater.Inflate(Resource.Layout.date_range_picker_three_options, container);
            }
            
            /// <summary>
            /// Maps the tapped block to its selection and passes it to the callback, then dismisses
            /// the dialog whichever view was tapped.
            /// </summary>
            void View.IOnClickListener.OnClick(View v)
            {
                switch (v.Id)
                {
                    case Resource.Id.deleteChoseSchedule_header_block:
                        _onSelected?.Invoke(DeleteThisInstanceSelection);
                        break;
                    
                    case Resource.Id.deleteChoseSchedule_second_block:
                        _onSelected?.Invoke(DeleteFollowingSelection);
                        break;
                    
                    case Resource.Id.deleteChoseSchedule_third_block:
                        _onSelected?.Invoke(DeleteAllInSeriesSelection);
                        break;
                }
                
                Dismiss();
            }
        }
    }
}
