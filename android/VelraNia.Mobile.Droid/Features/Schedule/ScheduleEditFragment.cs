/*
 * Drives a screen for creating or editing one schedule event (a shift) for selected employees, a
 * job and an optional task. A static factory serializes a ScheduleEditModel to JSON in the
 * fragment arguments. OnCreate deserializes it, and OnViewCreated binds the views and pushes each
 * model value through the Set methods, which write the model, refresh the view, clear the related
 * error text and mark changes. The employee, job and task pickers return through OnActivityResult,
 * while dates, times and repeat options use in-place dialogs. Saving first checks employee job
 * permissions, then creates, updates, or asks which part of a recurring series to update, and
 * either finishes the activity with the saved events or shows per-field errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.JobPicker;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Helpers;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Groups;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Models;
using VelraNia.Mobile.Services.Scheduling;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Extensions;
using VelraNia.Mobile.UI.Models;
using ICharSequence = Java.Lang.ICharSequence;
using AndroidX.Fragment.App;
using AndroidX.Core.Content;

namespace VelraNia.Mobile.Droid.Features.Schedule
{
    public partial class ScheduleEditFragment : EditFragment, CompoundButton.IOnCheckedChangeListener, View.IOnClickListener, ITextWatcher
    {
        /// <summary>
        /// Request codes passed to StartActivityForResult; OnActivityResult switches on them to
        /// route each picker's result to the right setter, so they must stay distinct.
        /// </summary>
        private const int SelectEmployeeRequest = 1;
        private const int SelectJobRequest = 2;
        private const int SelectTaskRequest = 3;

        /// <summary>
        /// Argument bundle keys for the model as JSON and for whether the screen edits an existing
        /// event; both factories write them and OnCreate reads them back.
        /// </summary>
        private const string ScheduleEditModelKey = "ScheduleEventModel";
        private const string IsEditKey = "IsEdit";
        /// <summary>
        /// Extra name under which HandleActionResults returns the saved events to the calling
        /// activity as JSON.
        /// </summary>
        public const string UpdatedScheduleEventsKey = "UpdatedScheduleEvents";

        /// <summary>
        /// Set true by most setters and by note edits; OnViewCreated resets it to false after the
        /// initial population so loading the model does not count as a change.
        /// </summary>
        private bool _hasChanges;
        /// <summary>
        /// Holds the repeat switch state until Save copies it into the model's DoesRepeat; the
        /// switch handler does not write the model.
        /// </summary>
        private bool _pendingRepeatOption;
        /// <summary>
        /// False while OnViewCreated applies the initial switch states, so those change visibility
        /// at once; set true at its end so later toggles animate.
        /// </summary>
        private bool _runAnimations;

        private View _endLayout;
        private View _repeatLayout;
        private View _repeatDaysLayout;

        private Button _startDate;
        private Button _startTime;
        private Button _endDate;
        private Button _endTime;
        private EditText _notes;

        private TextView _selectedJob;
        private TextView _selectedTask;

        private TextView _repeatCycle;
        private TextView _repeatDays;
        private TextView _repeatEndsOn;
        private TextView _selectedEmployeesError;
        private TextView _jobError;
        private TextView _timeError;
        private TextView _repeatError;

        /// <summary>
        /// Child fragment showing the selected employees and groups as chips; found in
        /// OnViewCreated and filled by SetEmployees.
        /// </summary>
        private EmployeeChipCollectionFragment _employees;

        private TextView _jobChipTextView;
        private TextView _taskChipTextView;

        private View _jobChipView;
        private View _taskChipView;

        /// <summary>
        /// Exposes the change flag to the base edit fragment.
        /// </summary>
        public override bool HasChanges => _hasChanges;

        /// <summary>
        /// Filled by ServiceInjector.InjectProperties in OnCreate; they are null until that call
        /// has run.
        /// </summary>
        [Inject] private ITaskService _taskService { get; set; }
        [Inject] private IEmployeeService _employeeService { get; set; }
        [Inject] private IGroupService _groupService { get; set; }
        [Inject] private IJobService _jobService { get; set; }
        [Inject] private IScheduleService _scheduleService { get; set; }
        [Inject] private IReportingService _reportingService { get; set; }

        private bool _isEdit;
        /// <summary>
        /// The working copy of the event; the setters write into it and Save sends it to the
        /// schedule service.
        /// </summary>
        private ScheduleEditModel _scheduleModel;

        /// <summary>
        /// Builds the add screen with defaults: today for start and end date, 08:00 to 16:30,
        /// weekly cycle with no days and repetition off, the given employees preselected and the
        /// given job id (0 when none is passed). TimeSpan.FromHours(16.5) gives 16:30.
        /// </summary>
        public static ScheduleEditFragment CreateFragmentForAdd(int[] preSelectedEmployeeIds, int selectedJobId = 0)
        {
            var editModel = new ScheduleEditModel
            {
                SelectedEmployeeIds = preSelectedEmployeeIds,
                StartDate = DateTime.Now.Date,
                EndDate = DateTime.Now.Date,
                StartTime = TimeSpan.FromHours(8),
                EndTime = TimeSpan.FromHours(16.5),
                Cycle = RepeatCycle.Weekly,
                DoesRepeat = false,
                IsAllDay = false,
                RepeatDays = 0,
                SelectedJobId = selectedJobId
            };

            // The model travels as a JSON string in the arguments bundle; OnCreate deserializes it
            // into a fresh object rather than sharing this instance.
            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(editModel);

            var fragment = new ScheduleEditFragment();

            var bundle = new Bundle();
            bundle.PutBoolean(IsEditKey, false);
            bundle.PutString(ScheduleEditModelKey, jsonString);

            fragment.Arguments = bundle;

            return fragment;
        }

        /// <summary>
        /// Same as the add factory but with the caller's model and the edit flag true, which
        /// changes the employee title, the employee picker options and the path Save takes.
        /// </summary>
        public static ScheduleEditFragment CreateFragmentForEdit(ScheduleEditModel model)
        {
            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(model);

            var fragment = new ScheduleEditFragment();

            var bundle = new Bundle();
            bundle.PutString(ScheduleEditModelKey, jsonString);
            bundle.PutBoolean(IsEditKey, true);

            fragment.Arguments = bundle;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Injection must run before anything uses the service properties, including the
            // setters reached from OnViewCreated and OnLowMemory.
            ServiceInjector.InjectProperties(this);

            // Both values come from the arguments written by the two factories.
            _isEdit = Arguments.GetBoolean(IsEditKey, false);

            var scheduleModelJson = Arguments.GetString(ScheduleEditModelKey);
            _scheduleModel =
                Newtonsoft.Json.JsonConvert.DeserializeObject<ScheduleEditModel>(scheduleModelJson);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _startDate = view.FindViewById<Button>(Resource.Id.start_date);
            _startTime = view.FindViewById<Button>(Resource.Id.start_time);
            _endDate = view.FindViewById<Button>(Resource.Id.end_date);
            _endTime = view.FindViewById<Button>(Resource.Id.end_time);
            _notes = view.FindViewById<EditText>(Resource.Id.notes);
            _notes.Hint = LocalizedStrings.EnterNotes;

            var selectedEmployeesTextView = view.FindViewById<TextView>(Resource.Id.selected_employees_title);
            selectedEmployeesTextView.Text = LocalizedStrings.SelectedEmployee;

            _selectedJob = view.FindViewById<TextView>(Resource.Id.selected_job);
            _selectedTask = view.FindViewById<TextView>(Resource.Id.selected_job_task);

            _repeatCycle = view.FindViewById<TextView>(Resource.Id.repeat_cycle);
            _repeatDays = view.FindViewById<TextView>(Resource.Id.repeat_days);
            _repeatDaysLayout = view.FindViewById<View>(Resource.Id.repeat_days_layout);
            _repeatEndsOn = view.FindViewById<TextView>(Resource.Id.repeat_ends_on);
            _selectedEmployeesError = view.FindViewById<TextView>(Resource.Id.selected_employees_error);
            _jobError = view.FindViewById<TextView>(Resource.Id.job_error);
            _timeError = view.FindViewById<TextView>(Resource.Id.time_error);
            _repeatError = view.FindViewById<TextView>(Resource.Id.repeat_error);

            _endLayout = view.FindViewById<View>(Resource.Id.end_layout);
            _repeatLayout = view.FindViewById<View>(Resource.Id.repeat_layout);

            var detailsTitle = view.FindViewById<TextView>(Resource.Id.details_title);
            detailsTitle.Text = LocalizedStrings.Details;

            var allDayTitle = view.FindViewById<TextView>(Resource.Id.all_day_title);
            allDayTitle.Text = LocalizedStrings.AllDay;

            var startTitle = view.FindViewById<TextView>(Resource.Id.start_title);
            startTitle.Text = LocalizedStrings.Start;

            var endTitle = view.FindViewById<TextView>(Resource.Id.end_title);
            endTitle.Text = LocalizedStrings.End;

            var repeatTitle = view.FindViewById<TextView>(Resource.Id.repeat_title);
            repeatTitle.Text = LocalizedStrings.Repeat;

            var repeatCycleTitle = view.FindViewById<TextView>(Resource.Id.repeat_cycle_title);
            repeatCycleTitle.Text = LocalizedStrings.RepeatCycle;

            var repeatsOnTitle = view.FindViewById<TextView>(Resource.Id.repeat_days_title);
            repeatsOnTitle.Text = LocalizedStrings.RepeatsOn;

            var endsOnTitle = view.FindViewById<TextView>(Resource.Id.repeat_ends_on_title);
            endsOnTitle.Text = LocalizedStrings.EndsOn;

            // These views all share the fragment as click listener; OnClick dispatches on the view
            // id.
            _startDate.SetOnClickListener(this);
            _startTime.SetOnClickListener(this);
            _endDate.SetOnClickListener(this);
            _endTime.SetOnClickListener(this);
            _selectedJob.SetOnClickListener(this);
            _selectedTask.SetOnClickListener(this);
            _repeatDaysLayout.SetOnClickListener(this);

            var changeEmployeesButton = view.FindViewById<Button>(Resource.Id.edit_selected_employees);
            changeEmployeesButton.SetOnClickListener(this);
            changeEmployeesButton.Text = LocalizedStrings.Change;

            view.FindViewById<View>(Resource.Id.repeat_cycle_layout).SetOnClickListener(this);
            view.FindViewById<View>(Resource.Id.repeat_ends_on_layout).SetOnClickListener(this);
            
            _jobChipView = view.FindViewById<View>(Resource.Id.selected_job_chip);
            _taskChipView = view.FindViewById<View>(Resource.Id.selected_job_task_chip);

            // Each chip is a layout with its own chip_text and chip_close; the job chip hides its
            // close button so a job can only be replaced through the picker, while the task chip's
            // close clears the task.
            _jobChipTextView = _jobChipView.FindViewById<TextView>(Resource.Id.chip_text);
            var jobChipCloseView = _jobChipView.FindViewById<FrameLayout>(Resource.Id.chip_close);
            jobChipCloseView.Visibility = ViewStates.Gone;

            _taskChipTextView = _taskChipView.FindViewById<TextView>(Resource.Id.chip_text);
            var taskChipCloseView = _taskChipView.FindViewById<FrameLayout>(Resource.Id.chip_close);

            // The plain tap-to-select texts start hidden; ToggleJobText and ToggleTaskText decide
            // which of each text and chip pair is shown.
            _selectedJob.Visibility = ViewStates.Gone;
            _selectedTask.Visibility = ViewStates.Gone;
            _jobChipView.SetOnClickListener(new Common.OnClickListener(async (v) => await ChangeJob()));
            _taskChipTextView.SetOnClickListener(new Common.OnClickListener(async (v) => await ChangeTask()));
            taskChipCloseView.SetOnClickListener(new Common.OnClickListener((v) => SetTask(null)));

            // The listener is attached before Checked is set so a true model value fires
            // OnCheckedChanged; because _runAnimations is still false, the layouts switch without
            // animation. A checked all-day switch also zeroes both times and sets the end date
            // here, and the later setters read those values back from the model.
            var allDaySwitch = view.FindViewById<Switch>(Resource.Id.all_day_switch);
            allDaySwitch.SetOnCheckedChangeListener(this);
            allDaySwitch.Checked = _scheduleModel.IsAllDay;
            
            var repeatSwitch = view.FindViewById<Switch>(Resource.Id.repeat_switch);
            repeatSwitch.SetOnCheckedChangeListener(this);
            // A true DoesRepeat fires the handler, which sets _pendingRepeatOption; a false value
            // fires nothing and leaves it at its initial false, so the two agree either way.
            repeatSwitch.Checked = _scheduleModel.DoesRepeat;

            _employees =
                (EmployeeChipCollectionFragment) ChildFragmentManager.FindFragmentById(Resource.Id.selected_employees);

            // Replaces the title set above: singular when editing an existing event, plural when
            // adding.
            selectedEmployeesTextView.Text = _isEdit
                ? LocalizedStrings.SelectedEmployee
                : LocalizedStrings.SelectedEmployees;

            // Fire-and-forget load of the chip data; the empty group array passed here is what
            // SetEmployees writes into the model's SelectedGroupIds.
            SetEmployees(_scheduleModel.SelectedEmployeeIds, new int[0]).Ignore();

            // SetJob runs first and checks the stored task against the job's restrictions; if it
            // clears the task, the following SetTask receives null and shows the placeholder.
            SetJob(_scheduleModel.SelectedJobId);
            SetTask(_scheduleModel.SelectedTaskId);

            // Captured first because SetStartDate also calls SetEndDate with the start date,
            // overwriting the model's end date; the saved value is reapplied after it. Example:
            // start 3 May, end 4 May; SetStartDate sets the end to 3 May, then SetEndDate(endDate)
            // restores 4 May.
            var endDate = _scheduleModel.EndDate;

            SetStartDate(_scheduleModel.StartDate);
            SetStartTime(_scheduleModel.StartTime);

            SetEndDate(endDate);
            SetEndTime(_scheduleModel.EndTime);

            // With WeekDaysMonFri, SetRepeatCycle overwrites RepeatDays with MondayThruFriday
            // before SetRepeatDays displays it; for the other cycles the stored days are shown as
            // they are.
            SetRepeatCycle(_scheduleModel.Cycle);
            SetRepeatDays(_scheduleModel.RepeatDays);
            // A null RepeatEndsOn shows the tap-to-select-date placeholder.
            SetRepeatEndsOnDate(_scheduleModel.RepeatEndsOn);

            _notes.Text = _scheduleModel.Notes;
            // Attached after the initial text is set so loading the notes does not mark a change.
            _notes.AddTextChangedListener(this);
            _notes.ClearFocus();

            // Resets the change flag raised by the setters above and enables animations for later
            // switch toggles.
            _hasChanges = false;
            _runAnimations = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Needed for OnCreateOptionsMenu to add the save action; attachToRoot is false because
            // the fragment manager adds the view itself.
            HasOptionsMenu = true;
            return inflater.Inflate(Resource.Layout.schedule_edit, container, false);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);

            inflater.Inflate(Resource.Menu.action_save, menu);

            menu.FindItem(Resource.Id.action_save).SetTitle(LocalizedStrings.Save);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_save:
                    HandleSave();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // A cancelled or failed picker returns early, so the current selection stays as it
            // was.
            if (resultCode != (int) Result.Ok)
                return;

            switch (requestCode)
            {
                case SelectEmployeeRequest:
                    var employees = data.GetIntArrayExtra("SelectedEmployees");
                    var groups = data.GetIntArrayExtra("SelectedGroups");
                    SetEmployees(employees, groups).Ignore();
                    break;
                case SelectJobRequest:
                    // GetIntExtra falls back to 0 when the extra is missing, so such a result
                    // selects id 0.
                    var jobId = data.GetIntExtra("JobId", 0);
                    SetJob(jobId);
                    break;
                case SelectTaskRequest:
                    var task = data.GetIntExtra("TaskId", 0);
                    SetTask(task);
                    break;
            }
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            // Reports the low-memory event to the reporting service, tagged with this fragment's
            // name.
            _reportingService.LowMemory(nameof(ScheduleEditFragment));
        }

        #region Event handlers

        /// <summary>
        /// ChangeJob and ChangeTask are async but not awaited here; each picker starts once their
        /// background employee lookup has finished.
        /// </summary>
        void View.IOnClickListener.OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.edit_selected_employees:
                    ChangeEmployees();
                    break;
                case Resource.Id.start_date:
                    SelectStartDate();
                    break;
                case Resource.Id.start_time:
                    SelectStartTime();
                    break;
                case Resource.Id.end_date:
                    SelectEndDate();
                    break;
                case Resource.Id.end_time:
                    SelectEndTime();
                    break;
                case Resource.Id.selected_job:
                    ChangeJob();
                    break;
                case Resource.Id.selected_job_task:
                    ChangeTask();
                    break;
                case Resource.Id.repeat_cycle_layout:
                    SelectRepeatCycle();
                    break;
                case Resource.Id.repeat_days_layout:
                    SelectRepeatDays();
                    break;
                case Resource.Id.repeat_ends_on_layout:
                    SelectRepeatEndsOn();
                    break;
            }
        }

        /// <summary>
        /// Handles both switches. For all-day, the start time button and the whole end row fade or
        /// slide out when checked and come back when unchecked.
        /// </summary>
        void CompoundButton.IOnCheckedChangeListener.OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            switch (buttonView.Id)
            {
                case Resource.Id.all_day_switch:

                    if (_runAnimations)
                    {
                        var startAnimation =
                            AnimationUtils.LoadAnimation(Context,
                                isChecked ? Android.Resource.Animation.FadeOut : Android.Resource.Animation.FadeIn);

                        var endAnimation =
                            AnimationUtils.LoadAnimation(Context,
                                isChecked ? Android.Resource.Animation.SlideOutRight : Android.Resource.Animation.SlideInLeft);

                        // The listeners receive the final visibility, shown when all-day is off;
                        // AnimationListener applies it when the animation ends, so views being
                        // hidden stay on screen during the fade-out.
                        var listener1 = new AnimationListener(_startTime, !isChecked);
                        var listener2 = new AnimationListener(_endLayout, !isChecked);

                        startAnimation.SetAnimationListener(listener1);
                        endAnimation.SetAnimationListener(listener2);

                        _startTime.StartAnimation(startAnimation);
                        _endLayout.StartAnimation(endAnimation);
                    }
                    else
                    {
                        _startTime.Visibility = _endLayout.Visibility = isChecked ? ViewStates.Gone : ViewStates.Visible;
                    }

                    // Turning all-day on collapses the event to the start day at midnight: start 3
                    // May 08:00 to 16:30 becomes start and end 3 May 00:00. Turning it off keeps
                    // those values.
                    if (isChecked)
                    {
                        SetStartTime(TimeSpan.FromHours(0));
                        SetEndTime(TimeSpan.FromHours(0));
                        SetEndDate(_scheduleModel.StartDate);
                    }

                    // The model flag follows the switch right away, unlike repeat, which waits for
                    // Save.
                    _scheduleModel.IsAllDay = isChecked;
                    break;
                case Resource.Id.repeat_switch:

                    if (_runAnimations)
                    {
                        var animation =
                            AnimationUtils.LoadAnimation(Context,
                                isChecked ? Android.Resource.Animation.SlideInLeft : Android.Resource.Animation.SlideOutRight);

                        var listener = new AnimationListener(_repeatLayout, isChecked);
                        animation.SetAnimationListener(listener);
                        _repeatLayout.StartAnimation(animation);
                    }
                    else
                    {
                        _repeatLayout.Visibility = isChecked ? ViewStates.Visible : ViewStates.Gone;
                    }

                    // Only staged here; Save copies it into DoesRepeat.
                    _pendingRepeatOption = isChecked;
                    break;
            }
        }

        void ITextWatcher.AfterTextChanged(IEditable s)
        {
            // Every edit copies the whole notes text into the model and marks a change.
            _scheduleModel.Notes = _notes.Text;
            _hasChanges = true;
        }

        void ITextWatcher.BeforeTextChanged(ICharSequence s, int start, int count, int after) { }

        void ITextWatcher.OnTextChanged(ICharSequence s, int start, int before, int count) { }

        /// <summary>
        /// Applies a view's final visibility around a view animation: a view being shown becomes
        /// visible at the start so the incoming animation can be seen, and each target gets its
        /// final state, visible or gone, when the animation ends.
        /// </summary>
        class AnimationListener : Java.Lang.Object, Animation.IAnimationListener
        {
            private readonly bool _isShowing;
            private readonly View _target;

            public AnimationListener(View target, bool isShowing)
            {
                _target = target;
                _isShowing = isShowing;
            }

            void Animation.IAnimationListener.OnAnimationEnd(Animation animation)
            {
                _target.Visibility = _isShowing ? ViewStates.Visible : ViewStates.Gone;
            }

            void Animation.IAnimationListener.OnAnimationRepeat(Animation animation) { }

            void Animation.IAnimationListener.OnAnimationStart(Animation animation)
            {
                if (_isShowing)
                    _target.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Asks how to apply an edit to an event that belongs to a recurring series and reports the
        /// choice through the callback as one of the three constants.
        /// </summary>
        class UpdateDialog : AndroidX.Fragment.App.DialogFragment, View.IOnClickListener
        {
            public const int OnlyThis = 1;
            public const int AllInSeries = 2;
            public const int FutureInSeries = 3;

            private readonly Action<int> _selectionMade;

            /// <summary>
            /// Parameterless constructor for Android to recreate the dialog; a dialog built this
            /// way has no callback, so a selection only dismisses it.
            /// </summary>
            public UpdateDialog()
            {
            }

            public UpdateDialog(Action<int> selectionMade)
            {
                _selectionMade = selectionMade;
            }

            public override void OnViewCreated(View view, Bundle savedInstanceState)
            {
                base.OnViewCreated(view, savedInstanceState);

                var titleTextView = view.FindViewById<TextView>(Resource.Id.title);
                titleTextView.Text = LocalizedStrings.UpdateSchedule;

                var opt1TitleTextView = view.FindViewById<TextView>(Resource.Id.option1_title);
                opt1TitleTextView.Text = LocalizedStrings.OnlyThisShift;

                var opt1DescTextView = view.FindViewById<TextView>(Resource.Id.option1_description);
                opt1DescTextView.Text = LocalizedStrings.OtherShiftsInTheSeriesWillRemainUnchanged;

                var opt2TitleTextView = view.FindViewById<TextView>(Resource.Id.option2_title);
                opt2TitleTextView.Text = LocalizedStrings.FutureShiftsInSeries;

                var opt2DescTextView = view.FindViewById<TextView>(Resource.Id.option2_description);
                opt2DescTextView.Text = LocalizedStrings.OnlyFutureShiftsInTheSeriesWillBeUpdated;

                var opt3TitleTextView = view.FindViewById<TextView>(Resource.Id.option3_title);
                opt3TitleTextView.Text = LocalizedStrings.AllShiftsInSeries;

                var opt3DescTextView = view.FindViewById<TextView>(Resource.Id.option3_description);
                opt3DescTextView.Text = LocalizedStrings.AllShiftsInTheSeriesWillBeUpdated;

                view.FindViewById<View>(Resource.Id.option1).SetOnClickListener(this);
                view.FindViewById<View>(Resource.Id.option2).SetOnClickListener(this);
                view.FindViewById<View>(Resource.Id.option3).SetOnClickListener(this);
            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                return inflater.Inflate(Resource.Layout.dialog_schedule_update_options, container);
            }

            /// <summary>
            /// Dismisses before reporting. Layout order differs from the constant values: option2
            /// reports FutureInSeries (3) and option3 reports AllInSeries (2).
            /// </summary>
            void View.IOnClickListener.OnClick(View v)
            {
                Dismiss();

                switch (v.Id)
                {
                    case Resource.Id.option1:
                        _selectionMade?.Invoke(OnlyThis);
                        break;
                    case Resource.Id.option3:
                        _selectionMade?.Invoke(AllInSeries);
                        break;
                    case Resource.Id.option2:
                        _selectionMade?.Invoke(FutureInSeries);
                        break;
                }
            }
        }

        #endregion
        
        #region State Modification

        /// <summary>
        /// Opens the multi-select employee picker seeded with the current employee and group ids;
        /// add and edit modes pass different flags to CreateIntent. The result returns under
        /// SelectEmployeeRequest.
        /// </summary>
        private void ChangeEmployees()
        {
            var intent = _isEdit
                ? EmployeePickerMultiActivity.CreateIntent(Context, false, false, MustUseEmployee.No,
                    _scheduleModel.SelectedEmployeeIds, _scheduleModel.SelectedGroupIds)
                : EmployeePickerMultiActivity.CreateIntent(Context, true, true, MustUseEmployee.No,
                    _scheduleModel.SelectedEmployeeIds, _scheduleModel.SelectedGroupIds);

            StartActivityForResult(intent, SelectEmployeeRequest);
        }

        /// <summary>
        /// For non-owners the job picker is limited by an id list built off the UI thread: members
        /// of the selected groups, the selected employees and the current user, with duplicates
        /// removed by Union. Example: groups giving {4,5}, selected {5,7} and user 9 yield
        /// {4,5,7,9}. Owners pass null.
        /// </summary>
        private async Task ChangeJob()
        {
            var employeeId = _employeeService.User.EmployeeId;

            int[] employeeIds = null;

            if (_employeeService.User.Role != EmployeeRole.Owner)
            {
                employeeIds = await Task.Run(() =>
                    _groupService.GetEmployeeIdsFromGroups(_scheduleModel.SelectedGroupIds).Union(_scheduleModel
                        .SelectedEmployeeIds).Union(new[] { employeeId }).ToArray());
            }

            var intent = JobPickerActivity.CreateIntent(Context, employeeId, employeeIds, EmployeeJobInclusion.All);

            StartActivityForResult(intent, SelectJobRequest);
        }

        /// <summary>
        /// Same employee scoping as ChangeJob, plus the selected job id so the task picker can list
        /// tasks by job.
        /// </summary>
        private async Task ChangeTask()
        {
            var employeeId = _employeeService.User.EmployeeId;

            int[] employeeIds = null;

            if (_employeeService.User.Role != EmployeeRole.Owner)
            {
                employeeIds = await Task.Run(() =>
                    _groupService.GetEmployeeIdsFromGroups(_scheduleModel.SelectedGroupIds).Union(_scheduleModel
                        .SelectedEmployeeIds).Union(new[] { employeeId }).ToArray());
            }

            var intent = TaskPickerActivity.CreateIntentForTasksByJobAndEmployees(Context,
                _scheduleModel.SelectedJobId, employeeId, employeeIds, EmployeeJobInclusion.All);

            StartActivityForResult(intent, SelectTaskRequest);
        }

        /// <summary>
        /// Each of these picker dialogs opens on the current model value and passes the chosen
        /// value to the matching setter.
        /// </summary>
        private void SelectStartDate()
        {
            var dialog = Dialogs.PickDate(Context, _scheduleModel.StartDate, SetStartDate);
            dialog.Show();
        }

        private void SelectStartTime()
        {
            var dialog = Dialogs.PickTime(Context, _scheduleModel.StartTime, SetStartTime);
            dialog.Show();
        }

        private void SelectEndDate()
        {
            var dialog = Dialogs.PickDate(Context, _scheduleModel.EndDate, SetEndDate);
            dialog.Show();
        }

        private void SelectEndTime()
        {
            var dialog = Dialogs.PickTime(Context, _scheduleModel.EndTime, SetEndTime);
            dialog.Show();
        }

        private void SelectRepeatCycle()
        {
            // Inverse of GetRepeatCycleForPosition; an unlisted cycle falls back to position 1
            // (Weekly). Both must match the order of the labels passed to SingleSelect below.
            int GetCurrentCyclePosition()
            {
                switch (_scheduleModel.Cycle)
                {
                    case RepeatCycle.Daily:
                        return 0;
                    case RepeatCycle.Weekly:
                        return 1;
                    case RepeatCycle.BiWeekly:
                        return 2;
                    case RepeatCycle.WeekDaysMonFri:
                        return 3;
                    case RepeatCycle.Monthly:
                        return 4;
                    default:
                        return 1;
                }
            }

            var dialog = Dialogs.SingleSelect(Context, LocalizedStrings.RepeatCycles, GetCurrentCyclePosition(),(position, name) =>
            {
                var cycle = GetRepeatCycleForPosition(position);
                SetRepeatCycle(cycle);
            }, LocalizedStrings.Daily, LocalizedStrings.Weekly, LocalizedStrings.BiWeekly, LocalizedStrings.WeekDaysMonFri,
                LocalizedStrings.Monthly);

            dialog.Show();
        }

        /// <summary>
        /// Maps a dialog row to its cycle, e.g. position 4 gives Monthly; a position outside 0 to 4
        /// throws ArgumentException with a localized message.
        /// </summary>
        internal static RepeatCycle GetRepeatCycleForPosition(int position)
        {
            switch (position)
            {
                case 0:
                    return RepeatCycle.Daily;
                case 1:
                    return RepeatCycle.Weekly;
                case 2:
                    return RepeatCycle.BiWeekly;
                case 3:
                    return RepeatCycle.WeekDaysMonFri;
                case 4:
                    return RepeatCycle.Monthly;
                default:
                    throw new ArgumentException(
                        string.Format(LocalizedStrings.RepeatCycleForPositionStringInvalid, position));
            }
        }

        private void SelectRepeatDays()
        {
            var dialog = Dialogs.MultiSelect(
                Context,
                LocalizedStrings.RepeatDays,
                items =>
                {
                    // Aggregate without a seed throws on an empty sequence, so an empty or null
                    // selection is handled first as None.
                    if (items.IsNullOrEmpty())
                    {
                        SetRepeatDays(RepeatDaysFlags.None);
                        return;
                    }

                    // ORs the chosen flags into one value, e.g. ticking Monday and Wednesday gives
                    // Monday | Wednesday.
                    var selectedOption = items
                        .Select(x => x.Value)
                        .Aggregate((a, b) => a | b);

                    SetRepeatDays(selectedOption);
                },
                new[]
                {
                    new Dialogs.MultiSelectItem<RepeatDaysFlags>
                    {
                        // Each row starts ticked when its flag is already set in the model's
                        // RepeatDays.
                        Text = LocalizedStrings.Sunday,
                        IsSelected = _scheduleModel.RepeatDays.HasFlag(RepeatDaysFlags.Sunday),
                        Value = RepeatDaysFlags.Sunday
                    },
                    new Dialogs.MultiSelectItem<RepeatDaysFlags>
                    {
                        Text = LocalizedStrings.Monday,
                        IsSelected = _scheduleModel.RepeatDays.HasFlag(RepeatDaysFlags.Monday),
                        Value = RepeatDaysFlags.Monday
                    },
                    new Dialogs.MultiSelectItem<RepeatDaysFlags>
                    {
                        Text = LocalizedStrings.Tuesday,
                        IsSelected = _scheduleModel.RepeatDays.HasFlag(RepeatDaysFlags.Tuesday),
                        Value = RepeatDaysFlags.Tuesday
                    },
                    new Dialogs.MultiSelectItem<RepeatDaysFlags>
                    {
                        Text = LocalizedStrings.Wednesday,
                        IsSelected = _scheduleModel.RepeatDays.HasFlag(RepeatDaysFlags.Wednesday),
                        Value = RepeatDaysFlags.Wednesday
                    },
                    new Dialogs.MultiSelectItem<RepeatDaysFlags>
                    {
                        Text = LocalizedStrings.Thursday,
                        IsSelected = _scheduleModel.RepeatDays.HasFlag(RepeatDaysFlags.Thursday),
                        Value = RepeatDaysFlags.Thursday
                    },
                    new Dialogs.MultiSelectItem<RepeatDaysFlags>
                    {
                        Text = LocalizedStrings.Friday,
                        IsSelected = _scheduleModel.RepeatDays.HasFlag(RepeatDaysFlags.Friday),
                        Value = RepeatDaysFlags.Friday
                    },
                    new Dialogs.MultiSelectItem<RepeatDaysFlags>
                    {
                        Text = LocalizedStrings.Saturday,
                        IsSelected = _scheduleModel.RepeatDays.HasFlag(RepeatDaysFlags.Saturday),
                        Value = RepeatDaysFlags.Saturday
                    }
                });

            dialog.Show();
        }

        private void SelectRepeatEndsOn()
        {
            // Cleared on opening, so the repeat error disappears even if the picker is then
            // cancelled.
            ClearError(_repeatError);

            // With no end date set, the picker opens on the current UTC date.
            var defaultDate = _scheduleModel.RepeatEndsOn ?? DateTime.UtcNow.Date;

            var dialog = Dialogs.PickDate(Context,
                defaultDate,
                dt => { SetRepeatEndsOnDate(dt); });

            dialog.Show();
        }

        /// <summary>
        /// Stores the ids first, then loads the employee records and the matching groups in a
        /// background task and hands both to the chip fragment.
        /// </summary>
        private async Task SetEmployees(int[] employeeIds, int[] groupIds)
        {
            _scheduleModel.SelectedEmployeeIds = employeeIds;
            _scheduleModel.SelectedGroupIds = groupIds;

            ClearError(_selectedEmployeesError);

            var (employees, groups) = await Task.Run(async () =>
            {
                var emps = await _employeeService.GetEmployeesAsync(employeeIds);
                // Keeps only the groups whose id appears in groupIds.
                var grps = _groupService.GetGroups().Where(x => groupIds.Contains(x.GroupId));
                return (emps, grps);
            });

            _employees.SetItems(employees, groups);

            _hasChanges = true;
        }

        /// <summary>
        /// Stores the job and shows its chip or the placeholder, then checks the current task
        /// against the job's task restriction: under OnlyRestrictedTasks the task must be in
        /// RestrictedTaskIds, under AllExceptRestrictedTasks it must not be. A task that fails the
        /// check is cleared and a toast says so.
        /// </summary>
        private void SetJob(int jobId)
        {
            ClearError(_jobError);

            var job = _jobService.GetJob(jobId);
            _scheduleModel.SelectedJobId = jobId;
            ToggleJobText(job);

            if (_scheduleModel.SelectedTaskId != null)
            {
                switch (job.RestrictionTypeTask)
                {
                    case CSRestrictionType.None:
                        break;
                    case CSRestrictionType.OnlyRestrictedTasks:
                        if (!job.RestrictedTaskIds.Contains(_scheduleModel.SelectedTaskId.Value))
                        {
                            SetTask(null);

                            Android.Widget.Toast.MakeText(Context,
                                LocalizedStrings.TaskRemovedDueToSelectedJobRestrictions,
                                Android.Widget.ToastLength.Short).Show();
                        }
                        break;
                    case CSRestrictionType.AllExceptRestrictedTasks:
                        if (job.RestrictedTaskIds.Contains(_scheduleModel.SelectedTaskId.Value))
                        {
                            SetTask(null);

                            Android.Widget.Toast.MakeText(Context,
                                LocalizedStrings.TaskRemovedDueToSelectedJobRestrictions,
                                Android.Widget.ToastLength.Short).Show();
                        }
                        break;
                }
            }

            _hasChanges = true;
        }

        /// <summary>
        /// A job shows its NameAndNumber in the chip; null shows the bracketed tap-to-select text
        /// instead.
        /// </summary>
        private void ToggleJobText(Job job)
        {
            if (job != null)
            {
                _selectedJob.Visibility = ViewStates.Gone;
                _jobChipView.Visibility = ViewStates.Visible;
                _jobChipTextView.Text = job.NameAndNumber;
                return;
            }

            _jobChipView.Visibility = ViewStates.Gone;
            _selectedJob.Visibility = ViewStates.Visible;
            _selectedJob.Text = "[" + LocalizedStrings.TapToSelectJob + "]";
        }

        /// <summary>
        /// A value loads the task, shows it as a chip and clears the job error; null shows the
        /// placeholder and clears the model's task.
        /// </summary>
        private void SetTask(int? selectedTaskId)
        {
            if (selectedTaskId.HasValue)
            {
                ClearError(_jobError);

                var task = _taskService.GetTaskById(selectedTaskId.Value);
                _scheduleModel.SelectedTaskId = selectedTaskId;
                ToggleTaskText(task);
                _hasChanges = true;
            }
            else
            {
                ToggleTaskText();
                _scheduleModel.SelectedTaskId = null;
            }
        }

        private void ToggleTaskText(TaskCode task = null)
        {
            if (task != null)
            {
                _selectedTask.Visibility = ViewStates.Gone;
                _taskChipView.Visibility = ViewStates.Visible;
                _taskChipTextView.Text = task.NameTrim;
                return;
            }

            _taskChipView.Visibility = ViewStates.Gone;
            _selectedTask.Visibility = ViewStates.Visible;
            _selectedTask.Text = "[" + LocalizedStrings.TapToSelectTaskOptional + "]";
        }

        /// <summary>
        /// Changing the start date also moves the end date to the same day: picking 10 June sets
        /// both to 10 June, and a different end date has to be picked afterwards.
        /// </summary>
        private void SetStartDate(DateTime dt)
        {
            ClearError(_timeError);

            _scheduleModel.StartDate = dt;
            _startDate.Text = new CSDateTimeLocale(dt, _employeeService.User.DateTimeFormat).ShortDate;

            SetEndDate(dt);
        }

        private void SetStartTime(TimeSpan ts)
        {
            ClearError(_timeError);

            _scheduleModel.StartTime = ts;
            // Formats the time of day by adding it to DateTime's minimum value, e.g. 16.5 hours
            // shows as 16:30 in the short time format.
            _startTime.Text = (new DateTime().Add(ts)).GetShortTimeString();
            _hasChanges = true;
        }

        private void SetEndDate(DateTime dt)
        {
            ClearError(_timeError);

            _scheduleModel.EndDate = dt;
            _endDate.Text = new CSDateTimeLocale(dt, _employeeService.User.DateTimeFormat).ShortDate;
            _hasChanges = true;
        }

        private void SetEndTime(TimeSpan ts)
        {
            ClearError(_timeError);

            _scheduleModel.EndTime = ts;
            _endTime.Text = (new DateTime().Add(ts)).GetShortTimeString();
            _hasChanges = true;
        }

        /// <summary>
        /// Sets the cycle along with the visibility and state of the repeat-days row:
        /// WeekDaysMonFri shows it locked to Monday to Friday, Weekly and BiWeekly show it
        /// editable, Daily and Monthly hide it. The row slides in only when it is gone and slides
        /// out only when it is visible.
        /// </summary>
        private void SetRepeatCycle(RepeatCycle cycle)
        {
            ClearError(_repeatError);

            switch (cycle)
            {
                case RepeatCycle.WeekDaysMonFri:
                    if (_repeatDaysLayout.Visibility == ViewStates.Gone)
                    {
                        var repeatDaysLayoutAnimation = AnimationUtils.LoadAnimation(Context, Android.Resource.Animation.SlideInLeft);
                        repeatDaysLayoutAnimation.SetAnimationListener(new AnimationListener(_repeatDaysLayout, true));
                        _repeatDaysLayout.StartAnimation(repeatDaysLayoutAnimation);
                    }
                    
                    _repeatDaysLayout.Clickable = false;
                    _repeatDaysLayout.Enabled = false;
                    _repeatDays.Text = LocalizedStrings.MonTueWedThuFri;
                    // Writes the model directly rather than through SetRepeatDays, so the text is
                    // set just above and the change flag is raised at the end of this method.
                    _scheduleModel.RepeatDays = RepeatDaysFlags.MondayThruFriday;
                    _repeatDays.SetTextColor(ContextCompat.GetColorStateList(Context,Resource.Color.grayTextColor));
                    break;
                case RepeatCycle.Weekly:
                case RepeatCycle.BiWeekly:
                    if (_repeatDaysLayout.Visibility == ViewStates.Gone)
                    {
                        var repeatDaysLayoutAnimation = AnimationUtils.LoadAnimation(Context, Android.Resource.Animation.SlideInLeft);
                        repeatDaysLayoutAnimation.SetAnimationListener(new AnimationListener(_repeatDaysLayout, true));
                        _repeatDaysLayout.StartAnimation(repeatDaysLayoutAnimation);
                    }
                    
                    // Tapping is enabled again; the days from the previous choice are kept.
                    _repeatDaysLayout.Clickable = true;
                    _repeatDaysLayout.Enabled = true;
                    _repeatDays.SetTextColor(ContextCompat.GetColorStateList(Context, Resource.Color.grayBackgroundColor));
                    break;
                case RepeatCycle.Daily:
                case RepeatCycle.Monthly:
                    if (_repeatDaysLayout.Visibility == ViewStates.Visible)
                    {
                        var repeatDaysLayoutAnimation = AnimationUtils.LoadAnimation(Context, Android.Resource.Animation.SlideOutRight);
                        repeatDaysLayoutAnimation.SetAnimationListener(new AnimationListener(_repeatDaysLayout, false));
                        _repeatDaysLayout.StartAnimation(repeatDaysLayoutAnimation);
                    }
                    break;
            }

            _scheduleModel.Cycle = cycle;
            _repeatCycle.Text = cycle.GetRepeatCycleString();

            _hasChanges = true;
        }

        /// <summary>
        /// None shows a placeholder; any other value shows the text for its set flags.
        /// </summary>
        private void SetRepeatDays(RepeatDaysFlags dayFlags)
        {
            ClearError(_repeatError);

            _scheduleModel.RepeatDays = dayFlags;

            if (dayFlags == RepeatDaysFlags.None)
            {
                _repeatDays.Text = "[" + LocalizedStrings.TapToSelectDays + "]";
            }
            else
            {
                _repeatDays.Text = dayFlags.GetRepeatDaysFlagsString();
            }

            _hasChanges = true;
        }

        private void SetRepeatEndsOnDate(DateTime? dt)
        {
            ClearError(_repeatError);

            _scheduleModel.RepeatEndsOn = dt;

            // A null date shows the placeholder; a value is formatted with the user's date format.
            if (!dt.HasValue)
            {
                _repeatEndsOn.Text = "[" + LocalizedStrings.TapToSelectDate + "]";
            }
            else
            {
                _repeatEndsOn.Text = new CSDateTimeLocale((DateTime) dt, _employeeService.User.DateTimeFormat).ShortDate;
            }

            _hasChanges = true;
        }

        /// <summary>
        /// On success, the saved events return to the caller as JSON under UpdatedScheduleEventsKey
        /// with Result.Ok, a toast confirms, and the host activity finishes. Otherwise each error
        /// is routed by field name to its error view; unlisted names are ignored, and where two
        /// names share one view the later message replaces the earlier one.
        /// </summary>
        private void HandleActionResults(ValidationResults<IEnumerable<ScheduleEventUIModel>> results)
        {
            if (results.IsValid)
            {
                var serializedData = Newtonsoft.Json.JsonConvert.SerializeObject(results.Data);
                var intent = new Intent();
                intent.PutExtra(UpdatedScheduleEventsKey, serializedData);
                Activity.SetResult(Result.Ok, intent);

                Toast.MakeText(Context, LocalizedStrings.ScheduleSaved, ToastLength.Long).Show();
                Activity.Finish();
            }
            else
            {
                foreach (var error in results.Errors)
                {
                    switch (error.FieldName)
                    {
                        case "StartAndEnd":
                        case "Duration":
                            SetError(_timeError, error.ErrorMessage);
                            break;
                        case "RepeatDays":
                            SetError(_repeatError, error.ErrorMessage);
                            break;
                        case "RepeatEndsOn":
                            SetError(_repeatError, error.ErrorMessage);
                            break;
                        case "SelectedEmployeeIds":
                            SetError(_selectedEmployeesError, error.ErrorMessage);
                            break;
                        case "SelectedJobId":
                            SetError(_jobError, error.ErrorMessage);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// async void because the menu handler calls it without awaiting. A non-empty permission
        /// message is shown with a question appended, and Save runs only on Yes; an empty or null
        /// message saves at once.
        /// </summary>
        private async void HandleSave()
        {
            var text = await _jobService.CheckEmployeeJobPermissions(_scheduleModel.SelectedEmployeeIds, _scheduleModel.SelectedGroupIds, _scheduleModel.SelectedJobId);

            if (!string.IsNullOrEmpty(text))
            {
                var alert = Droid.Common.Dialogs.SimpleConfirm(Context,
                            LocalizedStrings.EmployeeJobRestriction,
                            text + LocalizedStrings.AreYouSureYouWantToCreateAShiftForThem,
                            LocalizedStrings.Yes, async () =>
                            {
                                await Save();
                            }, LocalizedStrings.No);

                alert.Show();
            }
            else
                await Save();
        }

        /// <summary>
        /// Commits the staged repeat option, then takes one of three paths: create for a new event,
        /// a plain update for an event with no recurrence id, or the UpdateDialog for an event in a
        /// series.
        /// </summary>
        private async Task Save()
        {
            _scheduleModel.DoesRepeat = _pendingRepeatOption;

            if (!_isEdit)
            {
                HandleActionResults(await _scheduleService.CreateScheduleEvent(_scheduleModel));
            }
            else if (_scheduleModel.ScheduleEventRecurrenceId == null)
            {
                HandleActionResults(await _scheduleService.UpdateSchedule(_scheduleModel));
            }
            else
            {
                new UpdateDialog(async selection =>
                {
                    // Updating only this shift sends the event with repetition off.
                    if (selection == UpdateDialog.OnlyThis)
                    {
                        _scheduleModel.DoesRepeat = false;
                    }

                    // The flag is true only for FutureInSeries; AllInSeries and OnlyThis both pass
                    // false, and OnlyThis differs by having DoesRepeat set to false.
                    HandleActionResults(await _scheduleService.UpdateSchedule(_scheduleModel, selection == UpdateDialog.FutureInSeries));
                }).Show(Activity.SupportFragmentManager, "UPDATE");
            }
        }

        /// <summary>
        /// Shows the message and shakes the view; ClearError hides it again, and each setter clears
        /// the error view tied to its field.
        /// </summary>
        private void SetError(TextView target, string message)
        {
            target.Text = message;
            target.Visibility = ViewStates.Visible;
            target.Shake();
        }

        private void ClearError(TextView target)
        {
            target.Text = string.Empty;
            target.Visibility = ViewStates.Gone;
        }
        #endregion
    }
}
