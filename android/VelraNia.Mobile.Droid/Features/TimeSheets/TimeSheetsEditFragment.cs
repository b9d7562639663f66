/*
 * Shows a form for creating a new timesheet shift or editing an existing one, and sends the result
 * to the timesheet service. The factory methods pack a clock event, preselected employee ids and
 * access flags into the fragment arguments. OnViewCreated unpacks them, registers the result
 * launchers, injects services and fills the form through SetDate, SetTime, SetJob and SetTask.
 * Those helpers and the picker, permission and upload callbacks all write the shared selection
 * fields and the _hasChanges flag. SaveClockEvent then reads those fields back into a
 * TimesheetEditModel and routes it by edit mode and access flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using VelraNia.FeatureFlags;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.JobPicker;
using VelraNia.Mobile.Droid.Helpers;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Helpers;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Extensions;
using VelraNia.Mobile.Services.Groups;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Models;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.Services.Timesheets;
using VelraNia.Mobile.Storage;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Extensions;
using VelraNia.Mobile.UI.Models;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.TextField;
using Newtonsoft.Json;
using static VelraNia.Mobile.Droid.Common.Dialogs;
using VelraNia.Mobile.WebApi;
using Uri = Android.Net.Uri;
using ClockEventModel = VelraNia.Mobile.UI.Models.ClockEventModel;

namespace VelraNia.Mobile.Droid.Features.TimeSheets
{
    public class TimeSheetsEditFragment : EditFragment, ITextWatcher
    {
        /// <summary>
        /// Argument keys shared by the factory methods and OnViewCreated; a key renamed in one
        /// place must be renamed in the other, or the value silently reads back as its default.
        /// </summary>
        private const string ClockEventKey = "ClockEvent";
        private const string PreSelectedEmployeesKey = "PreSelectedEmployees";
        private const string IsEditKey = "IsEdit";
        private const string TimesheetAccessControlKey = "TimesheetAccessControl";
        /// <summary>
        /// Hour and minute offsets from local midnight. They give a new shift 08:00–16:00 in
        /// InitForAdd and each added break 12:00–12:30 on the start date.
        /// </summary>
        private const int StartShiftHourOffset = 8;
        private const int StartShiftMinuteOffset = 0;
        private const int EndShiftHourOffset = 16;
        private const int EndShiftMinuteOffset = 0;
        private const int StartBreakHourOffset = 12;
        private const int StartBreakMinuteOffset = 0;
        private const int EndBreakHourOffset = 12;
        private const int EndBreakMinuteOffset = 30;
        
        /// <summary>
        /// Reads the flag that the Set* helpers, note edits and attachment uploads raise.
        /// OnViewCreated clears it after the initial fill, so only user actions count.
        /// </summary>
        public override bool HasChanges => _hasChanges;

        /// <summary>
        /// The event being edited, deserialized from the arguments, or a default one from
        /// InitForAdd when no event was passed; breaks, attachments, exceptions and the employee id
        /// are read from it.
        /// </summary>
        private ClockEventModel _clockEvent;
        /// <summary>
        /// True only when a serialized clock event was supplied; this decides between
        /// CreateTimeSheet and the edit calls in SaveClockEvent and whether the employee picker
        /// allows several choices.
        /// </summary>
        private bool _isEdit;
        /// <summary>
        /// Flags cast from an int argument; CreateForNew never stores one, so new shifts read 0,
        /// and the edit-only checks skip the flags whenever _isEdit is false.
        /// </summary>
        private TimesheetsAccessControl _timesheetAccessControl;
        private IDateTimeFormat _dateTimeFormat;

        private Job _selectedJob;
        private TaskCode _selectedTask;
        /// <summary>
        /// Once SetDate has run, these hold only the calendar date with no time. The matching
        /// _selectedStartTime and _selectedEndTime hold the time of day, and SaveClockEvent adds
        /// the two together.
        /// </summary>
        private DateTime _selectedStartDate;
        private DateTime _selectedEndDate;
        private TimeSpan _selectedStartTime;
        private TimeSpan _selectedEndTime;
        private string _notes;
        /// <summary>
        /// A set, so an id picked twice or passed twice in the arguments counts once; in edit mode
        /// it starts with only the clock event's employee.
        /// </summary>
        private HashSet<int> _selectedEmployees;
        private bool _hasChanges;
        /// <summary>
        /// Written by StartCamera and read by OnTakePictureCallback, so the camera result handler
        /// knows which output URI and file to use or delete.
        /// </summary>
        private Uri _cameraOutputUri;
        private static Java.IO.File _file;
        
        private Button _startDate;
        private Button _startTime;
        private Button _endDate;
        private Button _endTime;
        private Button _addBreak;
        private Button _changeEmployees;
        private RecyclerView _exceptions;
        private RecyclerView _breaks;
        private EditText _notesEdit;
        private TextView _selectedJobName;
        private TextView _selectedTaskName;
        private TextView _employeeError;
        private TextView _timeError;
        private TextView _breaksError;
        private TextView _jobAndTaskError;
        private TextView _notesAndAttachmentsError;
        private EmployeeChipCollectionFragment _selectedEmployeesFragment;
        private LinearLayout _breakLabel;
        private TimeSheetsEditBreakListAdapter _breaksAdapter;
        private TimeSheetsEditAttachmentListAdapter _attachmentsAdapter;
        /// <summary>
        /// At most one upload progress dialog is tracked here; ShowAttachmentProgress replaces any
        /// earlier one and DismissAttachmentProgress clears the field.
        /// </summary>
        private AlertDialog _attachmentProgress;
        
        /// <summary>
        /// Launchers registered in OnViewCreated; each one routes its result to the matching
        /// On…Callback method below.
        /// </summary>
        private ActivityResultLauncher _startCameraPermissionResultLauncher;
        private ActivityResultLauncher _requestFileUploadPermissionActivityResultLauncher;
        private ActivityResultLauncher _requestOpenGalleryPermissionActivityResultLauncher;
        private ActivityResultLauncher _uploadFileActivityResultLauncher;
        private ActivityResultLauncher _takePictureActivityResultLauncher;
        private ActivityResultLauncher _selectJobLauncher;
        private ActivityResultLauncher _selectTaskLauncher;
        private ActivityResultLauncher _selectEmployeeLauncher;
        
        /// <summary>
        /// Filled by ServiceInjector.InjectProperties in OnViewCreated, so none of these may be
        /// used before that call.
        /// </summary>
        [Inject] private IAttachmentServiceV2 _attachmentService { get; set; }
        [Inject] private ITaskService _taskService { get; set; }
        [Inject] private ITimesheetService _timeSheetService { get; set; }
        [Inject] private IEmployeeService _employeeService { get; set; }
        [Inject] private IGroupService _groupService { get; set; }
        [Inject] private IJobService _jobService { get; set; }
        [Inject] private INetworkMonitor _networkMonitor { get; set; }
        [Inject] private Func<VelraNia.Mobile.Domain.Authentication.User> _funcUser { get; set; }
        [Inject] private IReportingService _reportingService { get; set; }
        [Inject] private IDomainMapper<Attachment, AttachmentModel> _attachmentModelDomainMapper { get; set; }
        [Inject] private IStorageUtils _storageUtils { get; set; }

        /// <summary>
        /// Builds an edit-mode fragment: the clock event goes in as JSON and the access flags as
        /// their int value. IsEdit is stored too, but OnViewCreated recomputes edit mode from
        /// whether the JSON is present.
        /// </summary>
        public static EditFragment CreateForEdit(
            ClockEventModel clockEvent,
            int[] preSelectedEmployees,
            TimesheetsAccessControl timesheetsAccessControl)
        {
            var bundle = new Bundle();
            bundle.PutString(ClockEventKey, JsonConvert.SerializeObject(clockEvent));
            bundle.PutIntArray(PreSelectedEmployeesKey, preSelectedEmployees);
            bundle.PutBoolean(IsEditKey, true);
            bundle.PutInt(TimesheetAccessControlKey, (int)timesheetsAccessControl);

            return new TimeSheetsEditFragment { Arguments = bundle };
        }

        /// <summary>
        /// Builds a create-mode fragment with no clock event, so OnViewCreated falls into the
        /// InitForAdd branch; a null id array becomes an empty selection there.
        /// </summary>
        public static EditFragment CreateForNew(int[] selectedEmployeeIds)
        {
            var bundle = new Bundle();
            bundle.PutIntArray(PreSelectedEmployeesKey, selectedEmployeeIds);

            return new TimeSheetsEditFragment { Arguments = bundle };
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            
            // The three permission launchers take a dictionary of permission name to granted flag;
            // the other launchers take an ActivityResult from a started activity.
            _startCameraPermissionResultLauncher = ActivityResultHelper.RegisterMultiplePermissionCallback(
                this,
                OnStartCameraPermissionCallback);
            
            _requestFileUploadPermissionActivityResultLauncher = ActivityResultHelper.RegisterMultiplePermissionCallback(
                this,
                OnRequestFileUploadPermissionCallback);
            
            _requestOpenGalleryPermissionActivityResultLauncher = ActivityResultHelper.RegisterMultiplePermissionCallback(
                this,
                OnRequestOpenGalleryPermissionCallback);
            
            _uploadFileActivityResultLauncher = ActivityResultHelper.RegisterCallback(this, OnUploadFileCallback);
            
            _takePictureActivityResultLauncher = ActivityResultHelper.RegisterCallback(this, OnTakePictureCallback);
            
            _selectJobLauncher = ActivityResultHelper.RegisterCallback(this, OnSelectJobCallback);
            
            _selectTaskLauncher = ActivityResultHelper.RegisterCallback(this, OnSelectTaskCallback);
            
            _selectEmployeeLauncher = ActivityResultHelper.RegisterCallback(this, OnSelectEmployeeCallback);

            // Must come before InitForAdd below, which reads _employeeService.User, and before any
            // click handler can fire.
            ServiceInjector.InjectProperties(this);
            
            _startDate = view.FindViewById<Button>(Resource.Id.timesheets_edit_button_pick_start_date);
            _startTime = view.FindViewById<Button>(Resource.Id.timesheets_edit_button_pick_start_time);
            _endDate = view.FindViewById<Button>(Resource.Id.timesheets_edit_button_pick_end_date);
            _endTime = view.FindViewById<Button>(Resource.Id.timesheets_edit_button_pick_end_time);
            _addBreak = view.FindViewById<Button>(Resource.Id.timesheets_edit_button_add_break);
            var attachFileButton = view.FindViewById<Button>(Resource.Id.timesheets_edit_button_add_attachment);
            _changeEmployees = view.FindViewById<Button>(Resource.Id.timesheets_edit_button_change_employee);
            _exceptions = view.FindViewById<RecyclerView>(Resource.Id.timesheets_edit_recycler_view_exceptions);
            _breaks = view.FindViewById<RecyclerView>(Resource.Id.timesheets_edit_recycler_view_breaks);
            var attachments = view.FindViewById<RecyclerView>(Resource.Id.timesheets_edit_recycler_view_attachments);
            _notesEdit = view.FindViewById<EditText>(Resource.Id.timesheets_edit_edit_text_notes);
            _selectedJobName = view.FindViewById<TextView>(Resource.Id.timesheets_edit_text_selected_job_name);
            _selectedTaskName = view.FindViewById<TextView>(Resource.Id.timesheets_edit_text_selected_task_name);
            _timeError = view.FindViewById<TextView>(Resource.Id.timesheets_edit_text_time_error);
            _breaksError = view.FindViewById<TextView>(Resource.Id.timesheets_edit_text_breaks_error);
            _jobAndTaskError = view.FindViewById<TextView>(Resource.Id.timesheets_edit_text_job_and_task_error);
            _notesAndAttachmentsError = view.FindViewById<TextView>(Resource.Id.timesheets_edit_text_notes_attachments_error);
            _employeeError = view.FindViewById<TextView>(Resource.Id.timesheets_edit_text_employee_error);
            _breakLabel = view.FindViewById<LinearLayout>(Resource.Id.timesheets_edit_linear_breaks_title_wrapper);
            _selectedEmployeesFragment = (EmployeeChipCollectionFragment)ChildFragmentManager.FindFragmentById(Resource.Id.timesheets_edit_fragment_selected_employees);
            
            // The IsEdit value read next is overwritten in both branches below, so the presence of
            // the ClockEvent string alone decides edit mode.
            var str = Arguments.GetString(ClockEventKey);
            _isEdit = Arguments.GetBoolean(IsEditKey, false);
            _timesheetAccessControl = (TimesheetsAccessControl)Arguments.GetInt(
                TimesheetAccessControlKey,
                0);
            
            if (str == null)
            {
                _clockEvent = InitForAdd();
                _isEdit = false;
                // Create mode: starts from the ids given to CreateForNew; a missing array yields
                // an empty set rather than null.
                _selectedEmployees = Arguments.GetIntArray(PreSelectedEmployeesKey)?.ToHashSet() ?? new HashSet<int>();
            }
            else
            {
                _clockEvent = JsonConvert.DeserializeObject<ClockEventModel>(str);
                _isEdit = true;
                // Edit mode: a saved clock event belongs to one employee, so the selection is
                // reset to that id and the preselected ids from the arguments are not used.
                _selectedEmployees = new HashSet<int> { _clockEvent.EmployeeId };
            }
            
            _dateTimeFormat = CSDateTimeLocale.CreateFormat("M/d/yyyy", "d/M/yyyy", "yyyy/M/d");
            
            // Asks the employee service for two permission results, with the second one scoped to
            // the current user's employee id. It then resolves them into a MustUse status for the
            // picker, and multi-selection is allowed only when creating.
            _changeEmployees.SetOnClickListener(new OnClickListener(async v =>
            {
                var preSelected = _selectedEmployees?.ToArray() ?? Array.Empty<int>();

                var canEdit = await _employeeService.IsPermitted(Permission.Edit);
                var canEditOther = await _employeeService.IsPermitted(Permission.Edit, employeeId: _funcUser().EmployeeId);
                var mustUse = MustUseEmployeeExtensions.ResolveStatus(canEdit, canEditSelf: canEditOther);
                
                var intent = EmployeePickerMultiActivity.CreateIntent(
                    ctx: Context,
                    includeGroups: false,
                    enableMultiSelection: !_isEdit,
                    mustUse,
                    preSelected,
                    Array.Empty<int>());

                _selectEmployeeLauncher.Launch(intent);
            }));

            _startDate.SetOnClickListener(new OnClickListener(_ =>
            {
                // Each picker passes its result into SetDate or SetTime with the matching field by
                // ref, so the dialog callback both stores the value and relabels the button.
                Dialogs.PickDate(Context, _selectedStartDate, date => SetDate(ref _selectedStartDate, date, _startDate)).Show();
            }));
            
            _endDate.SetOnClickListener(new OnClickListener(_ =>
            {
                Dialogs.PickDate(Context, _selectedEndDate, date => SetDate(ref _selectedEndDate, date, _endDate)).Show();
            }));
            
            _startTime.SetOnClickListener(new OnClickListener(_ =>
            {
                Dialogs.PickTime(Context, _selectedStartTime, time => SetTime(ref _selectedStartTime, time, _startTime)).Show();
            }));
            
            _endTime.SetOnClickListener(new OnClickListener(_ =>
            {
                Dialogs.PickTime(Context, _selectedEndTime, time => SetTime(ref _selectedEndTime, time, _endTime)).Show();
            }));

            // Only exceptions with no DateResolved are listed; resolved ones stay in
            // _clockEvent.Exceptions and are still sent back unchanged on save.
            var exceptions = new TimeSheetsEditExceptionsAdapter(_clockEvent.Exceptions?.Where(a => !a.DateResolved.HasValue));
            
            _exceptions.SetLayoutManager(new LinearLayoutManager(Context));
            _exceptions.SetAdapter(exceptions);

            // Break editing is allowed for every new shift, and for an existing one only with
            // AdminAccess.
            var canEditShiftBreakAndExceptions = (!_isEdit || _timesheetAccessControl.HasFlag(TimesheetsAccessControl.AdminAccess));
            _breaksAdapter = new TimeSheetsEditBreakListAdapter(_clockEvent.Breaks, canEditShiftBreakAndExceptions);

            _breaks.SetLayoutManager(new LinearLayoutManager(Context));
            _breaks.SetAdapter(_breaksAdapter);
            
            // Adds a default 12:00–12:30 break on the start date. Example: with the start date set
            // to any day D, the new break runs from D 12:00 to D 12:30, whatever the shift's start
            // and end times are.
            _addBreak.SetOnClickListener(new OnClickListener(v =>
            {
                try
                {
                    var breakStart = _selectedStartDate.Date
                        .Add(new TimeSpan(StartBreakHourOffset, StartBreakMinuteOffset, seconds: 0));
                    var breakEnd = _selectedStartDate.Date
                        .Add(new TimeSpan(EndBreakHourOffset, EndBreakMinuteOffset, seconds: 0));
                    
                    var breakModel = new ClockEventBreakModel
                    {
                        ClockEventId = _clockEvent.ClockEventId,
                        End = breakEnd,
                        EndPosition = new PositionModel {PositionStatus = PositionStatus.NotAvailable},
                        Start = breakStart
                    };

                    // The adapter gets a new sequence holding the old breaks plus the new one, and
                    // SetBreaks replaces its contents.
                    var newBreaks = _breaksAdapter.Breaks.Append(breakModel);
                    _breaksAdapter.SetBreaks(newBreaks);
                }
                catch (Exception ex)
                {
                    _reportingService.HandledException(ex);
                    Toast.MakeText(v.Context, LocalizedStrings.SorryAnErrorOccurred, ToastLength.Long).Show();
                }
            }));
            
            // Attachments can be changed on every new shift, and on an existing one with either
            // AdminAccess or EmployeeNoteAccess.
            var canEditAttachments = !_isEdit 
                || _timesheetAccessControl.HasFlag(TimesheetsAccessControl.AdminAccess) 
                || _timesheetAccessControl.HasFlag(TimesheetsAccessControl.EmployeeNoteAccess);
            _attachmentsAdapter = new TimeSheetsEditAttachmentListAdapter(canEditAttachments)
            {
                Attachments = _clockEvent.Attachments
            };
            
            attachments.SetLayoutManager(new LinearLayoutManager(Context));
            attachments.SetAdapter(_attachmentsAdapter);
            
            attachFileButton.SetOnClickListener(new OnClickListener(v =>
            {
                // Uploading needs a connection, so the check runs before the action sheet opens;
                // offline, only an alert is shown.
                if (!_networkMonitor.CurrentStatus.HasConnection)
                {
                    SimpleAlert(
                            context: Context,
                            title: LocalizedStrings.NoNetworkAvailable,
                            message: LocalizedStrings.ANetworkConnectionIsRequiredToPerformThisTaskPleaseTryAgainLater)
                        .Show();
                    return;
                }
                
                // Each sheet item calls a method that first checks permissions and then either
                // requests them or opens the camera, gallery or file chooser directly.
                IconActionSheet(Context, 
                        titleText: LocalizedStrings.AddAnAttachment,
                        actions: new[]
                        {
                            new Dialogs.ActionSheetItem {Icon = Resource.Drawable.icn_camera, Text = LocalizedStrings.TakePicture, Callback = TakePicture},
                            new Dialogs.ActionSheetItem {Icon = Resource.Drawable.icn_image, Text = LocalizedStrings.OpenGallery, Callback = OpenGallery},
                            new Dialogs.ActionSheetItem{Icon = Resource.Drawable.icn_file, Text = LocalizedStrings.AddFiles, Callback = AddFile},
                        })
                    .Show();
            }));

            // The listener is attached before the text is set, so setting the text fires
            // AfterTextChanged and raises _hasChanges. The reset near the end of this method
            // undoes that.
            _notesEdit.AddTextChangedListener(this);
            _notesEdit.Text = _clockEvent.Notes;
            _notes = _clockEvent.Notes;
            
            _selectedJobName.SetOnClickListener(new OnClickListener(v =>
            {
                var employeeId = _employeeService.User.EmployeeId;
                int[] managedEmployeeIds = null;
                
                // When the user's Role is nonzero or the user has EditOwnTime, the job picker gets
                // the selected employees plus the user's own id. Otherwise it gets null. Example:
                // selected {4, 9} and user 9 give {4, 9}.
                if ((byte)0 != _employeeService.User.Role || _employeeService.User.Permissions.EditOwnTime)
                {
                    managedEmployeeIds = _selectedEmployees
                        .Union(new [] { employeeId })
                        .ToArray();
                }

                var intent = JobPickerActivity.CreateIntent(Context, employeeId, managedEmployeeIds);
                _selectJobLauncher.Launch(intent);
            }));
            
            _selectedTaskName.SetOnClickListener(new OnClickListener(v =>
            {
                var employeeId = _employeeService.User.EmployeeId;
                // -1 is passed when no job is selected yet; the task picker gets the same id union
                // as the job picker, but only when Role is nonzero.
                var jobId = _selectedJob == null ? -1 : _selectedJob.JobId;
                int[] managedEmployeeIds = null;

                if ((byte) 0 != _employeeService.User.Role)
                {
                    managedEmployeeIds = _selectedEmployees
                        .Union(new [] { employeeId })
                        .ToArray();
                }
                var intent = TaskPickerActivity.CreateIntentForTasksByJobAndEmployees(
                    Context,
                    jobId,
                    employeeId,
                    managedEmployeeIds);
                _selectTaskLauncher.Launch(intent);
            }));
            
            // For a new shift these look up the ids of the default ClockEventModel from
            // InitForAdd; whatever comes back, including null, goes through SetJob and SetTask.
            var job = _jobService.GetJob(_clockEvent.JobId);
            var task = _taskService.GetTaskById(_clockEvent.TaskId);

            // These assignments are immediately replaced with date-only values by the SetDate
            // calls below.
            _selectedStartDate = _clockEvent.Start.DateTime;
            _selectedEndDate = _clockEvent.End.DateTime;
            
            SetDate(ref _selectedStartDate, _clockEvent.Start.Date, _startDate);
            SetTime(ref _selectedStartTime, _clockEvent.Start.TimeOfDay, _startTime);
            SetDate(ref _selectedEndDate, _clockEvent.End.Date, _endDate);
            SetTime(ref _selectedEndTime, _clockEvent.End.TimeOfDay, _endTime);
            // SetJob runs while _selectedTask is still null, so the job's task restrictions are
            // not checked against the saved task during setup.
            SetJob(job);
            SetTask(task);
            _notes = _clockEvent.Notes;

            // SetupEmployees is async void and fills the chip list whenever its lookup finishes;
            // it does not touch _hasChanges, so the reset below still holds.
            SetupEmployees();
            // Every Set* call above, and the notes text assignment, raised _hasChanges. Clearing
            // it here leaves the form unchanged until the user acts, so this line must stay after
            // all of them.
            _hasChanges = false;
            
            // Notes-only mode applies when editing with EmployeeNoteAccess but not AdminAccess.
            // Time, breaks, job, task, employee change and exceptions are locked, while notes and
            // attachments stay editable.
            if(_isEdit && !_timesheetAccessControl.HasFlag(TimesheetsAccessControl.AdminAccess) && _timesheetAccessControl.HasFlag(TimesheetsAccessControl.EmployeeNoteAccess))
            {
                DisableAllButNotesEdit();
            }

            // The remaining lines only set localized label and button text on views found in the
            // inflated layout.
            var selectedEmployeeLabel = view.FindViewById<TextView>(Resource.Id.timesheets_edit_text_selected_employee_label);
            selectedEmployeeLabel.Text = LocalizedStrings.SelectedEmployee;
            
            _changeEmployees.Text = LocalizedStrings.Change;
            
            var clockTimeLabel = view.FindViewById<TextView>(Resource.Id.timesheets_edit_text_clock_time_label);
            clockTimeLabel.Text = LocalizedStrings.ClockTime;
            
            var startTimeLabel = view.FindViewById<TextView>(Resource.Id.timesheets_edit_text_start_label);
            startTimeLabel.Text = LocalizedStrings.Start;
            
            var endTimeLabel = view.FindViewById<TextView>(Resource.Id.timesheets_edit_text_end_label);
            endTimeLabel.Text = LocalizedStrings.End;
            
            var breaksLabel = view.FindViewById<TextView>(Resource.Id.timesheets_edit_text_breaks_label);
            breaksLabel.Text = LocalizedStrings.Breaks;
            
            _addBreak.Text = LocalizedStrings.AddBreak;

            var jobAndTaskLabel = view.FindViewById<TextView>(Resource.Id.timesheets_edit_text_job_and_task_label);
            jobAndTaskLabel.Text = LocalizedStrings.JobAndTask;

            var jobLabel = view.FindViewById<TextView>(Resource.Id.timesheets_edit_text_job_label);
            jobLabel.Text = LocalizedStrings.Job;

            var taskLabel = view.FindViewById<TextView>(Resource.Id.timesheets_edit_text_task_label);
            taskLabel.Text = LocalizedStrings.Task;

            var notesAndAttachmentsLabel = view.FindViewById<TextView>(Resource.Id.timesheets_edit_text_notes_and_attachments_label);
            notesAndAttachmentsLabel.Text = LocalizedStrings.NotesAndAttachments;

            var notesLabel = view.FindViewById<TextInputLayout>(Resource.Id.timesheets_edit_text_input_layout_notes);
            notesLabel.Hint = LocalizedStrings.EnterNotes;

            attachFileButton.Text = LocalizedStrings.AddAttachment;
        }
        
        /// <summary>
        /// Replaces the whole selection with the ids returned under "SelectedEmployees";
        /// SetEmployees runs without being awaited and reports its own failures.
        /// </summary>
        private void OnSelectEmployeeCallback(object sender, ActivityResult activityResult)
        {
            if (activityResult.ResultCode == (int)Result.Ok)
            {
                var selectedEmployeeIds = activityResult.Data.GetIntArrayExtra("SelectedEmployees");
                SetEmployees(selectedEmployeeIds).Ignore();
            }
        }
        
        private void OnSelectTaskCallback(object sender, ActivityResult activityResult)
        {
            if(activityResult.ResultCode == (int)Result.Ok)
            {
                // A missing TaskId extra reads as 0 and fails the positive check, so the current
                // task stays in place.
                var taskId = activityResult.Data.GetIntExtra("TaskId", 0);
                if (taskId > 0)
                {
                    var task = _taskService.GetTaskById(taskId);
                    SetTask(task);
                }
            }
        }
        
        private void OnSelectJobCallback(object sender, ActivityResult activityResult)
        {
            if(activityResult.ResultCode == (int)Result.Ok)
            {
                // Same rule as the task callback: a missing or non-positive JobId leaves the
                // selection unchanged.
                var jobId = activityResult.Data.GetIntExtra("JobId", 0);
                
                if (jobId > 0)
                {
                    var job = _jobService.GetJob(jobId);
                    SetJob(job);
                }
            }
        }
        
        private void OnRequestOpenGalleryPermissionCallback(object sender, Dictionary<string, bool> results)
        {
            // Opens the gallery only if every requested permission was granted; an empty or null
            // result also counts as a refusal.
            if (!results.IsNullOrEmpty() && results.All(a => a.Value))
            {
                var gallery = new Intent(Intent.ActionPick, Android.Provider.MediaStore.Images.Media.ExternalContentUri);
                gallery.PutExtra(Intent.ExtraAllowMultiple, true);
                _uploadFileActivityResultLauncher.Launch(gallery);
            }
            else
            {
                DismissAttachmentProgress();
                // The alert appears only when the helper returns a non-empty list for this
                // fragment; otherwise the refusal is silent apart from closing the progress
                // dialog.
                var needsPermission = PermissionHelper.ShouldRequestExternalFilePermissions(this, null);
                if (!needsPermission.IsNullOrEmpty())
                {
                    SimpleAlert(
                        context: Context,
                        title: LocalizedStrings.StoragePermissionNeeded,
                        message: LocalizedStrings.NeedsPermissionToReadYourFilesToOpenGalleryToUploadAsAnAttachment
                    ).Show();
                }
            }
        }
        
        private void OnRequestFileUploadPermissionCallback(object sender, Dictionary<string, bool> results)
        {
            // Same pattern as the gallery callback, but it opens the file chooser through
            // StartFileUpload on success.
            if (!results.IsNullOrEmpty() && results.All(a => a.Value))
            {
                StartFileUpload();
            }
            else
            {
                DismissAttachmentProgress();
                var needsPermission = PermissionHelper.ShouldRequestExternalFilePermissions(this, null);
                if (!needsPermission.IsNullOrEmpty())
                {
                    SimpleAlert(
                        context: Context,
                        title: LocalizedStrings.StoragePermissionNeeded,
                        message: LocalizedStrings.NeedsPermissionToReadYourFilesToSelectOneToUploadAsAnAttachment
                    ).Show();
                }
            }
        }

        /// <summary>
        /// Handles both the gallery and file chooser results. The progress dialog is shown first,
        /// even for a cancelled pick, and is dismissed at the end on every path.
        /// </summary>
        private async void OnUploadFileCallback(object sender, ActivityResult activityResult)
        {
            ShowAttachmentProgress();
            
            if (activityResult.ResultCode == (int)Result.Ok)
            {
                // Turns the returned intent data, which may hold one or several selected items,
                // into the file list that the attachment service uploads.
                var fileSelectionResults = Common.Utils.GetFilesFromIntent(activityResult.Data, _storageUtils);

                try
                {
                    var attachmentDomains = await _attachmentService.CreateAttachments(fileSelectionResults);
                    // An empty or null result from the service is treated as a failure: an error
                    // toast is shown and the existing attachments are left as they were.
                    if (attachmentDomains.IsNullOrEmpty())
                    {
                        Toast.MakeText(Context, LocalizedStrings.SorryButAnErrorHasOccurred, ToastLength.Long).Show();
                        DismissAttachmentProgress();
                        return;
                    }

                    // New attachments are mapped to models and appended after the existing ones,
                    // so earlier attachments keep their order.
                    var attachments = _attachmentsAdapter.Attachments
                        .Concat(attachmentDomains.Select(a => _attachmentModelDomainMapper.MapToModel(a)));
                    _attachmentsAdapter.Attachments = attachments;
                    _hasChanges = true;
                }
                catch (Exception e)
                {
                    _reportingService.HandledException(e);
                    var attachmentErrorMessage = _attachmentService.GetExceptionMessage(e);
                    Toast.MakeText(Context, attachmentErrorMessage, ToastLength.Long).Show();
                }
            }

            DismissAttachmentProgress();
        }

        private void OnStartCameraPermissionCallback(object sender, Dictionary<string, bool> results)
        {
            // The camera starts only when every requested permission was granted.
            if (!results.IsNullOrEmpty() && results.All(a => a.Value))
            {
                StartCamera();
            }
            else
            {
                DismissAttachmentProgress();
                // Camera and storage permissions are checked separately, so one refusal can show
                // both alerts, one after the other.
                var needsPermission = PermissionHelper.ShouldRequestCameraPermissions(this, null);
                if (!needsPermission.IsNullOrEmpty())
                {
                    SimpleAlert(
                            context: Context,
                            title: LocalizedStrings.CameraPermissionNeeded,
                            message: LocalizedStrings.NeedsPermissionToAccessYourCameraInOrderToTakeAPicture)
                        .Show();
                }

                needsPermission = PermissionHelper.ShouldRequestExternalFilePermissions(this, null);
                if (!needsPermission.IsNullOrEmpty())
                {
                    SimpleAlert(
                            context: Context,
                            title: LocalizedStrings.StoragePermissionNeeded,
                            message: LocalizedStrings.NeedsPermissionToSaveThePictureToYourDevice)
                        .Show();
                }
            }
        }

        private async void OnTakePictureCallback(object sender, ActivityResult activityResult)
        {
            try
            {
                // On a cancelled or failed capture the prepared output URI is deleted, so nothing
                // from that capture is attached.
                if (activityResult.ResultCode != (int)Result.Ok)
                {
                    Common.Utils.DeleteUri(Context, _cameraOutputUri);
                    return;
                }
                    
                ShowAttachmentProgress();
                // The helper may return a different URI for the same file; the returned value
                // replaces the stored one before it is read as an attachment.
                _cameraOutputUri = Common.Utils.ScanMediaFromFileIfOldVersion(Context, _file, _cameraOutputUri);
                
                try
                {
                    // The single captured file is uploaded through the same CreateAttachments call
                    // that handles picked files.
                    var attachmentDomains = await _attachmentService.CreateAttachments(new [] { Common.Utils.GetFileFromUri(_cameraOutputUri, _storageUtils) });
                    if (attachmentDomains.IsNullOrEmpty())
                    {
                        Toast.MakeText(Context, LocalizedStrings.SorryButAnErrorHasOccurred, ToastLength.Long).Show();
                        DismissAttachmentProgress();
                        return;
                    }

                    var attachments = _attachmentsAdapter.Attachments
                        .Concat(attachmentDomains.Select(a => _attachmentModelDomainMapper.MapToModel(a)));
                    _attachmentsAdapter.Attachments = attachments;
                    _hasChanges = true;
                }
                catch (Exception e)
                {
                    _reportingService.HandledException(e);
                    var attachmentErrorMessage = _attachmentService.GetExceptionMessage(e);
                    Toast.MakeText(Context, attachmentErrorMessage, ToastLength.Long).Show();
                }
        
                DismissAttachmentProgress();
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                DismissAttachmentProgress();
            }
        }

        /// <summary>
        /// Used for notes-only edits: it hides the employee change button and the exceptions list,
        /// and locks the time, break and job-and-task views.
        /// </summary>
        private void DisableAllButNotesEdit()
        {
            DisableTimeViews();
            DisableBreaksView();
            DisableJobAndTaskView();
            
            _changeEmployees.Visibility = ViewStates.Gone;
            _exceptions.Visibility = ViewStates.Gone;
            
            ChangeViewColorToDisabled();
        }
        
        private void ChangeViewColorToDisabled()
        {
            // Applies one color state list to the time buttons and the job and task labels, and a
            // secondary color to the notes text and hint.
            var disabledColor = ContextCompat.GetColorStateList(Context, Resource.Color.button_material_light);
            _startDate.SetTextColor(disabledColor);
            _startTime.SetTextColor(disabledColor);
            _endDate.SetTextColor(disabledColor);
            _endTime.SetTextColor(disabledColor);
            _selectedJobName.SetTextColor(disabledColor);
            _selectedTaskName.SetTextColor(disabledColor);
            _notesEdit.SetHintTextColor(ContextCompat.GetColorStateList(Context, Resource.Color.secondary_text));
            _notesEdit.SetTextColor(ContextCompat.GetColorStateList(Context, Resource.Color.secondary_text));
        }
        
        private void DisableJobAndTaskView()
        {
            _selectedJobName.Enabled = false;
            _selectedTaskName.Enabled = false;
            _jobAndTaskError.Visibility = ViewStates.Gone;
        }
        
        private void DisableBreaksView()
        {
            _breaks.Enabled = false;
            _addBreak.Visibility = ViewStates.Gone;
            _breaksError.Visibility = ViewStates.Gone;
            // In a locked form the break heading stays visible only when the clock event already
            // has breaks to show.
            _breakLabel.Visibility = _clockEvent.Breaks.IsNullOrEmpty() ? ViewStates.Gone : ViewStates.Visible;
        }

        private void DisableTimeViews()
        {
            _startDate.Enabled = false;
            _startTime.Enabled = false;
            _endDate.Enabled = false;
            _endTime.Enabled = false;
            _timeError.Visibility = ViewStates.Gone;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Turns on the options menu, so OnCreateOptionsMenu adds the Save item.
            HasOptionsMenu = true;
            return inflater.Inflate(Resource.Layout.fragment_timesheets_edit, container, attachToRoot: false);
        }
        
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            
            inflater.Inflate(Resource.Menu.timesheets_edit_menu, menu);
            var save = menu.FindItem(Resource.Id.menu_save);
            save.SetTitle(LocalizedStrings.Save);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var itemId = item.ItemId;
            
            if (itemId == Resource.Id.menu_save)
            {
                // SaveClockEvent runs asynchronously; the handler returns true at once, and the
                // save reports its own outcome through dialogs and toasts.
                SaveClockEvent();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            _reportingService.LowMemory(nameof(TimeSheetsEditFragment));
        }
        
        /// <summary>
        /// Checks the network, combines the date and time fields into start and end, re-dates
        /// breaks on overnight shifts, and sends the model. It then finishes the activity with Ok
        /// or shows the failure. Every path that returns dismisses the progress dialog.
        /// </summary>
        private async Task SaveClockEvent()
        {
            if (!_networkMonitor.CurrentStatus.HasConnection)
            {
                SimpleAlert(
                        context: Context,
                        title: LocalizedStrings.NoNetworkAvailable,
                        message: LocalizedStrings.ANetworkConnectionIsRequiredToPerformThisTaskPleaseTryAgainLater)
                    .Show();
                return;
            }
            
            AlertDialog progress = IndeterminateProgress(Context, LocalizedStrings.UploadingTimePleaseWait);

            try
            {
                progress.Show();
                // The date fields hold midnight after SetDate, so adding the time gives the full
                // moment. Example: start date D plus 22:00 gives D 22:00.
                var start = _selectedStartDate.Add(_selectedStartTime);
                var end = _selectedEndDate.Add(_selectedEndTime);

                ClearError(_breaksError);
                // Re-dating runs only when start and end fall on different dates and breaks exist.
                // Example: a shift from D 22:00 to D+1 06:00 with a break starting at D 02:00 is
                // before the start, so it moves to D+1 02:00.
                if (_selectedStartDate != _selectedEndDate && !_breaksAdapter.Breaks.IsNullOrEmpty())
                {
                    foreach (var @break in _breaksAdapter.Breaks)
                    {
                        if (@break.Start < start)
                        {
                            @break.Start = _selectedEndDate.Date.Add(@break.Start.TimeOfDay);
                        }
                        else if (@break.Start > end)
                        {
                            @break.Start = _selectedStartDate.Date.Add(@break.Start.TimeOfDay);
                        }

                        // Break ends follow the mirror rule: an end after the shift end moves to
                        // the start date, and one before the shift start moves to the end date,
                        // each keeping its time of day.
                        if (@break.End > end)
                        {
                            @break.End = _selectedStartDate.Date.Add(@break.End.TimeOfDay);
                        }
                        else if (@break.End < start)
                        {
                            @break.End = _selectedEndDate.Date.Add(@break.End.TimeOfDay);
                        }
                    }
                }
                
                var timesheetEditModel = new TimesheetEditModel
                {
                    Start = start,
                    End = end,
                    Notes = _notes,
                    ClockEventId = _clockEvent.ClockEventId,
                    JobId = _selectedJob?.JobId ?? 0,
                    TaskId = _selectedTask?.TaskId ?? 0,
                    Breaks = _breaksAdapter.Breaks,
                    EmployeeIds = _selectedEmployees,
                    Attachments = _attachmentsAdapter.Attachments,
                    Exceptions = _clockEvent.Exceptions
                };

                ValidationResult result = null;

                // New shifts are created. Edits go through EditTimeSheet with AdminAccess, or
                // through EditOwnTimeSheetNotes with EmployeeNoteAccess only. With neither flag,
                // result stays null.
                if (!_isEdit)
                {
                    result = await _timeSheetService.CreateTimeSheet(timesheetEditModel);
                }
                else
                {
                    if (_timesheetAccessControl.HasFlag(TimesheetsAccessControl.AdminAccess))
                    {
                        result = await _timeSheetService.EditTimeSheet(timesheetEditModel);
                    }
                    else if (_timesheetAccessControl.HasFlag(TimesheetsAccessControl.EmployeeNoteAccess))
                    {
                        var editedSuccessfully = await _timeSheetService.EditOwnTimeSheetNotes(timesheetEditModel);
                        if (!editedSuccessfully)
                        {
                            progress.Dismiss();
                            Toast.MakeText(Context, LocalizedStrings.ThereWasAProblemSaving, ToastLength.Long).Show();
                            return;
                        }

                        // The notes-only call returns only a bool, so success is turned into a new
                        // ValidationResult for the IsValid check below.
                        result = new ValidationResult();
                    }
                }

                // Covers a null result from the service and an edit made with neither access flag;
                // both show the same save-problem toast.
                if (result == null)
                {
                    progress.Dismiss();
                    Toast.MakeText(Context, LocalizedStrings.ThereWasAProblemSaving, ToastLength.Long).Show();
                    return;
                }
        
                
                // Invalid results keep the form open and show the message beside the field that
                // FieldName names.
                if (!result.IsValid)
                {
                    progress.Dismiss();
                    ShowValidationError(result);
                    return;
                }
                
                // The result is set before Finish so the calling activity receives Ok.
                Activity.SetResult(Result.Ok);
                progress.Dismiss();
                Toast.MakeText(Context, LocalizedStrings.TimeSaved, ToastLength.Long).Show();
                _reportingService.Event(_isEdit ? "Timesheet Shift Edited" : "Timesheet Shift Created");
                Activity.Finish();
            }
            catch (CSResponseException ex)
            {
                progress.Dismiss();
                // A BadRequest response is shown as the time already being approved. Pressing OK
                // ends the activity with Canceled. Other status codes are reported and show a
                // generic save error.
                if (ex.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    SimpleAlert(
                            context: Context,
                            title: LocalizedStrings.CannotEditTime,
                            message: LocalizedStrings.TimeYouAreTryingToEditIsAlreadyApprovedByYourAdmin,
                            onPressOk: () =>
                            {
                                Activity.SetResult(Result.Canceled);
                                Activity.Finish();
                            })
                        .Show();
                }
                else
                {
                    _reportingService.HandledException(ex);
                    ErrorAlert(Context, LocalizedStrings.WereSorryButThereWasAnErrorWhileTryingToSaveYourTime).Show();
                }
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                progress.Dismiss();
                ErrorAlert(Context, LocalizedStrings.WereSorryButThereWasAnErrorWhileTryingToSaveYourTime).Show();
            }
        }
        
        private void ShowValidationError(ValidationResult result)
        {
            // Only these five field names have an error view; any other name shows nothing after
            // the progress dialog has already been dismissed.
            switch (result.FieldName)
            {
                case "start_and_end":
                    ShowError(_timeError, result.ErrorMessage);
                    break;
                case "breaks":
                    ShowError(_breaksError, result.ErrorMessage);
                    break;
                case "selected_employee_ids":
                    ShowError(_employeeError, result.ErrorMessage);
                    break;
                case "job_and_task":
                    ShowError(_jobAndTaskError, result.ErrorMessage);
                    break;
                case "notes":
                    ShowError(_notesAndAttachmentsError, result.ErrorMessage);
                    break;
            }
        }

        private void ShowError(TextView targetView, string errorText)
        {
            targetView.Text = errorText;
            targetView.Visibility = ViewStates.Visible;
            // The error text is made visible before the shake so the shake plays on a visible
            // view.
            targetView.Shake();
        }

        /// <summary>
        /// Clears the notes error, copies the current text into _notes and marks the form as
        /// changed; the other two watcher methods do nothing.
        /// </summary>
        void ITextWatcher.AfterTextChanged(IEditable s)
        {
            ClearError(_notesAndAttachmentsError);
            _notes = _notesEdit.Text;
            _hasChanges = true;
        }
        
        void ITextWatcher.BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after){}
        
        void ITextWatcher.OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count){}
        
        /// <summary>
        /// Stores the new ids before fetching the employees; ConfigureAwait(true) resumes on the
        /// captured context, so SetItems runs where the view can be updated. If the fetch fails,
        /// the ids stay stored but the chips keep their old contents.
        /// </summary>
        private async Task SetEmployees(IEnumerable<int> employeeIds)
        {
            try
            {
                ClearError(_employeeError);
                _selectedEmployees = employeeIds.ToHashSet();
                var employees = await _employeeService.GetEmployeesAsync(employeeIds).ConfigureAwait(true);
                _selectedEmployeesFragment.SetItems(employees, null);
                _hasChanges = true;
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                Toast.MakeText(Context, LocalizedStrings.SorryAnErrorOccurred, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Fills the chip list once at startup. In edit mode it shows only the clock event's
        /// employee, and it skips the update when that lookup returns null or an empty list.
        /// </summary>
        private async void SetupEmployees()
        {
            try
            {
                if (_isEdit)
                {
                    var employee = await _employeeService.GetEmployeeAsync(_clockEvent.EmployeeId);
                    if (employee != null)
                    {
                        _selectedEmployeesFragment.SetItems(new[] { employee }, null);
                    }
                }
                else
                {
                    var employees = await _employeeService.GetEmployeesAsync(_selectedEmployees);
                    if (!employees.IsNullOrEmpty())
                    {
                        _selectedEmployeesFragment.SetItems(employees, null);
                    }
                }
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                Toast.MakeText(Context, LocalizedStrings.SorryAnErrorOccurred, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Stores only the date part and shows it formatted through CSDateTimeLocale with the
        /// user's DateTimeFormat and the patterns in _dateTimeFormat. Any error is reported and
        /// shown as a toast, and the field may keep its old value.
        /// </summary>
        private void SetDate(ref DateTime targetDate, DateTime newLocalDate, Button targetView)
        {
            try
            {
                ClearError(_timeError);
                targetDate = newLocalDate.Date;
                targetView.Text = new CSDateTimeLocale(newLocalDate, _employeeService.User.DateTimeFormat).FormattedAs(_dateTimeFormat);
                _hasChanges = true;
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                Toast.MakeText(Context, LocalizedStrings.SorryAnErrorOccurred, ToastLength.Short).Show();
            }
        }

        private void SetTime(ref TimeSpan targetTime, TimeSpan localTime, Button targetView)
        {
            try
            {
                ClearError(_timeError);
                targetTime = localTime;
                // The time is added to a default DateTime only so it can be formatted as a short
                // time string; the date part is not shown.
                targetView.Text = new DateTime().Add(localTime).GetShortTimeString();
                _hasChanges = true;
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                Toast.MakeText(Context, LocalizedStrings.SorryAnErrorOccurred, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Stores the job and clears a selected task that the job's restriction rules forbid. A
        /// null job shows the placeholder and returns before _hasChanges is set.
        /// </summary>
        private void SetJob(Job job)
        {
            try
            {
                ClearError(_jobAndTaskError);
                _selectedJob = job;
                
                if (job == null)
                {
                    _selectedJobName.Text = LocalizedStrings.BracketNoJobSelectedBracket;
                    _selectedJobName.SetTextColor(ContextCompat.GetColorStateList(Context, Resource.Color.hyperlink));
                    return;
                }
				
                var secondaryTextColorState = ContextCompat.GetColorStateList(Context, Resource.Color.secondary_text);
                _selectedJobName.SetTextColor(secondaryTextColorState);
                _selectedJobName.Text = job.NameAndNumber;
                
                _selectedTaskName.SetTextColor(ContextCompat.GetColorStateList(Context, Resource.Color.secondary_text));
                
                // Set unallowed task to null.
                if (_selectedTask != null)
                {
                    // AllExceptRestrictedTasks forbids tasks in RestrictedTaskIds, and
                    // OnlyRestrictedTasks allows only those. Example: with OnlyRestrictedTasks and
                    // ids {5, 7}, task 9 is cleared, while task 5 stays. Other restriction types
                    // leave the task selected.
                    switch (job.RestrictionTypeTask)
                    {
                        case CSRestrictionType.AllExceptRestrictedTasks:
                            if (job.RestrictedTaskIds.Contains(_selectedTask.TaskId))
                            {
                                SetTask(null);
                                Toast.MakeText(Context, LocalizedStrings.TaskRemovedDueToSelectedJobRestrictions, ToastLength.Short).Show();
                            }
                            break;
                        case CSRestrictionType.OnlyRestrictedTasks:
                            if (!job.RestrictedTaskIds.Contains(_selectedTask.TaskId))
                            {
                                SetTask(null);
                                Toast.MakeText(Context, LocalizedStrings.TaskRemovedDueToSelectedJobRestrictions, ToastLength.Short).Show();
                            }
                            break;
                    }
                }

                _hasChanges = true;
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                Toast.MakeText(Context, LocalizedStrings.SorryAnErrorOccurred, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// A null task shows the placeholder in the link color and returns before _hasChanges is
        /// set, the same as SetJob.
        /// </summary>
        private void SetTask(TaskCode task)
        {
            try
            {
                ClearError(_jobAndTaskError);
                _selectedTask = task;

                if (task == null)
                {
                    _selectedTaskName.Text = LocalizedStrings.BracketNoTaskSelectedBracket;
                    _selectedTaskName.SetTextColor(ContextCompat.GetColorStateList(Context, Resource.Color.hyperlink));
                    return;
                }
				
                var secondaryTextColorState = ContextCompat.GetColorStateList(Context, Resource.Color.secondary_text);
                _selectedJobName.SetTextColor(secondaryTextColorState);
                _selectedTaskName.Text = task.NameTrim;
                _selectedTaskName.SetTextColor(ContextCompat.GetColorStateList(Context, Resource.Color.secondary_text));
                _hasChanges = true;
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                Toast.MakeText(Context, LocalizedStrings.SorryAnErrorOccurred, ToastLength.Short).Show();
            }
        }

        private void TakePicture()
        {
            try
            {
                // The helper is given the camera permission as an extra permission; a null or
                // empty result is taken to mean nothing is missing and the camera starts right
                // away.
                var permissionsToRequest = PermissionHelper.CheckSelfExternalFilePermissions(Context, new[] { Android.Manifest.Permission.Camera });
                if (!permissionsToRequest.IsNullOrEmpty())
                {
                    _startCameraPermissionResultLauncher.Launch(permissionsToRequest.ToArray());
                }
                else
                {
                    StartCamera();
                }
            }
            catch (Exception e)
            {
                DismissAttachmentProgress();
                _reportingService.HandledException(e);
                GenericErrorAlert(Context).Show();
            }
        }

        private void StartCamera()
        {
            // The helper puts the output URI and file into the intent under "output" and
            // "output_file"; both are kept in fields for OnTakePictureCallback.
            var intent = Common.Utils.GetIntentWithFileForOpenCamera(Context);
            _cameraOutputUri = intent.GetParcelableExtraCompat("output", Java.Lang.Class.FromType(typeof(Uri))) as Uri;
            _file = intent.GetSerializableExtraCompat("output_file", Java.Lang.Class.FromType(typeof(Java.IO.File))) as Java.IO.File;
            
            // If no installed activity can handle the capture intent, the user sees a
            // not-supported alert instead of a launch.
            if (intent.ResolveActivity(Activity.PackageManager) == null)
            {
                SimpleAlert(
                        context: Context,
                        title: LocalizedStrings.NotSupported,
                        message: LocalizedStrings.SorryButItAppearsTakingPhotosForTheAppIsNotSupportedOnThisDevice)
                    .Show();
                return;
            }

            _takePictureActivityResultLauncher.Launch(intent);
        }

        private void StartFileUpload()
        {
            // Asks for openable content of any MIME type with multiple selection allowed, shown
            // through a chooser whose result goes to OnUploadFileCallback.
            Intent intent = new Intent(Intent.ActionGetContent)
                .SetType("*/*")
                .PutExtra(Intent.ExtraAllowMultiple, true)
                .AddCategory(Intent.CategoryOpenable);

            var chooser = Intent.CreateChooser(intent, LocalizedStrings.SelectAFile);
            _uploadFileActivityResultLauncher.Launch(chooser);
        }

        private void AddFile()
        {
            try
            {
                // Without the extra camera argument this checks only the file permissions; missing
                // ones are requested first, and the chooser opens from the permission callback.
                var permissionsToRequest = PermissionHelper.CheckSelfExternalFilePermissions(Context);
                if (!permissionsToRequest.IsNullOrEmpty())
                {
                    _requestFileUploadPermissionActivityResultLauncher.Launch(permissionsToRequest.ToArray());
                }
                else
                {
                    StartFileUpload();
                }
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                GenericErrorAlert(Context).Show();
            }
        }

        private void OpenGallery()
        {
            try
            {
                var permissionsToRequest = PermissionHelper.CheckSelfExternalFilePermissions(Context);
                if (!permissionsToRequest.IsNullOrEmpty())
                {
                    _requestOpenGalleryPermissionActivityResultLauncher.Launch(permissionsToRequest.ToArray());
                }
                else
                {
                    // The same gallery intent is built in OnRequestOpenGalleryPermissionCallback,
                    // so the two must be kept alike.
                    var gallery = new Intent(Intent.ActionPick, Android.Provider.MediaStore.Images.Media.ExternalContentUri);
                    gallery.PutExtra(Intent.ExtraAllowMultiple, true);
                    _uploadFileActivityResultLauncher.Launch(gallery);
                }
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                GenericErrorAlert(Context).Show();
            }
        }

        private void ShowAttachmentProgress()
        {
            // Any earlier dialog is dismissed first, so a second upload never leaves an older
            // dialog on screen.
            if (_attachmentProgress != null)
            {
                _attachmentProgress.Dismiss();
                _attachmentProgress = null;
            }
            
            _attachmentProgress = IndeterminateProgress(Context, LocalizedStrings.UploadingPleaseWait);
            _attachmentProgress.Show();
        }
        
        private void DismissAttachmentProgress()
        {
            if (_attachmentProgress != null)
            {
                _attachmentProgress.Dismiss();
                _attachmentProgress = null;
            }
        }

        private void ClearError(TextView targetView)
        {
            // The text is cleared before the fade, so a view that is hidden and later shown again
            // does not bring back an old message.
            targetView.Text = string.Empty;
            targetView.FadeOutGone();
        }

        /// <summary>
        /// Builds the default new shift: today 08:00 to 16:00 in local time, with the current UTC
        /// offset and positions marked not available.
        /// </summary>
        private ClockEventModel InitForAdd()
        {
            var now = DateTimeOffset.Now;
            var today = now.LocalDateTime.Date;
            // The date is rebuilt with Unspecified kind because a DateTimeOffset built from a
            // Local-kind DateTime throws when its offset differs from the local zone's offset for
            // that moment.
            var start = new DateTime(today.Ticks, DateTimeKind.Unspecified).Add(new TimeSpan(StartShiftHourOffset, StartShiftMinuteOffset, 0));
            var startDateTime = new DateTimeOffset(start, now.Offset);
            var end = new DateTime(today.Ticks, DateTimeKind.Unspecified).Add(new TimeSpan(EndShiftHourOffset, EndShiftMinuteOffset, 0));
            var endDateTime = new DateTimeOffset(end, now.Offset);

            // ActingEmployeeId is 0 when no user is signed in.
            var employeeId = _employeeService.User != null ? _employeeService.User.EmployeeId : 0;

            return new ClockEventModel
            {
                Start = startDateTime,
                End = endDateTime,
                EndPosition = new PositionModel {PositionStatus = PositionStatus.NotAvailable},
                StartPosition = new PositionModel {PositionStatus = PositionStatus.NotAvailable},
                ActingEmployeeId = employeeId
            };
        }

        private void ConfirmLeave()
        {
            // Asks before discarding changes; the destructive choice finishes the activity without
            // setting a result, and Stay closes the dialog.
            DestructiveConfirm(
                    context: Context,
                    title: LocalizedStrings.DiscardUnsavedChanges,
                    message: LocalizedStrings.YouveMadeChangesToThisTimeSegmentWouldYouLikeToDiscardTheChangesAndLeaveOrStayAndSaveTheChanges,
                    destructiveActionText: LocalizedStrings.DiscardAndLeave,
                    onDestructiveAction: () => Activity.Finish(),
                    regularNoText: LocalizedStrings.Stay)
                .Show();
        }
    }
}
