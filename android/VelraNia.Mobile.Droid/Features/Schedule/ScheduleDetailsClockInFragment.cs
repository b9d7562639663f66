/*
 * Builds the screen for clocking in, or switching the clock, from a scheduled event. It shows the
 * event's job, lets the user pick a task, enter notes and add attachments, then hands everything
 * to the time clock. OnCreate reads the schedule and an optional preselected task from the
 * fragment arguments as JSON. OnViewCreated registers the activity-result launchers, binds the
 * views and sets the button's label and colour from the employee's current clock state. Clicks are
 * routed to three flows. The attachment flow goes through permission checks, then a launcher, then
 * a callback, then the attachment service, and the new items are appended to the adapter; these
 * steps share a single progress-dialog field. The clock-in flow validates the task, location, job,
 * duplicate job and task, and attestation before calling the time clock and returning to the root
 * screen.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Core.View;
using AndroidX.Core.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.TimeTracking;
using VelraNia.Mobile.Droid.Helpers;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.Storage;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Extensions;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.Models;
using VelraNia.Mobile.UI.TimeTracking.Permissions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fragment = AndroidX.Fragment.App.Fragment;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace VelraNia.Mobile.Droid.Features.Schedule
{
    /// <summary>
    /// Acts as its own click listener; OnClick dispatches on the view id for the add-attachment
    /// button, the task picker text and the confirm button.
    /// </summary>
    public class ScheduleDetailsClockInFragment : Fragment, View.IOnClickListener
    {
        /// <summary>
        /// Bundle keys read in OnCreate: SelectedTaskKey and ScheduleKey carry JSON strings, and
        /// TaskCodeChosenInTaskPicker carries a boolean.
        /// </summary>
        public const string SelectedTaskKey = "SelectedTask";
        public const string TaskCodeChosenInTaskPicker = "TaskCodeChosenInTaskPicker";
        public const string ScheduleKey = "SCHEDULE_KEY";

        /// <summary>
        /// When true, the task was fixed before this screen opened, so the picker area is hidden
        /// and the task name is shown read-only.
        /// </summary>
        private bool _taskCodeChosenInTaskPicker;
        /// <summary>
        /// Copied from the deserialized schedule and used as the index into _timeClock; it stays 0
        /// if no schedule argument was supplied.
        /// </summary>
        private int _employeeId;

        /// <summary>
        /// Snapshot taken in OnViewCreated that decides the button label, its colour and the
        /// progress message; ClockIn re-reads the state for its duplicate check.
        /// </summary>
        private EmployeeState _currentState;
        private ScheduleEventUIModel _schedule;
        private TaskCode _selectedTask;

        /// <summary>
        /// Both values are filled by StartCamera from the camera intent's extras and are consumed
        /// by OnTakePictureCallback once the camera returns.
        /// </summary>
        private Android.Net.Uri _cameraOutputUri;
        private Java.IO.File _file;
        /// <summary>
        /// The only handle to the attachment progress dialog; ShowAttachmentProgress dismisses any
        /// earlier dialog before replacing it, and DismissAttachmentProgress nulls the field, so at
        /// most one dialog is referenced at a time.
        /// </summary>
        private AlertDialog _attachmentProgress;

        private Button _clockInConfirm;
        private TextView _taskName;
        private TextView _optionalTaskName;
        private NestedScrollView _scroll;
        private EditText _notes;
        private LinearLayout _taskArea;
        private Toolbar _toolbar;
        private AttachmentsAdapter _attachmentsAdapter;
        /// <summary>
        /// Registered in OnViewCreated. The three permission launchers return dictionaries of grant
        /// results, and the upload launcher is shared by the gallery and file pickers, so both end
        /// in OnUploadFileCallback.
        /// </summary>
        private ActivityResultLauncher _startCameraPermissionResultLauncher;
        private ActivityResultLauncher _requestFileUploadPermissionActivityResultLauncher;
        private ActivityResultLauncher _requestOpenGalleryPermissionActivityResultLauncher;
        private ActivityResultLauncher _uploadFileActivityResultLauncher;
        private ActivityResultLauncher _takePictureActivityResultLauncher;
        private ActivityResultLauncher _selectTaskLauncher;

        /// <summary>
        /// These injected properties are filled by ServiceInjector.InjectProperties in OnCreate;
        /// none of them can be used before that call.
        /// </summary>
        [Inject]
        private ITimeClock _timeClock { get; set; }
        [Inject]
        private IJobService _jobService { get; set; }
        [Inject]
        private IAttachmentServiceV2 _attachmentService { get; set; }
        [Inject]
        private ILocationService _locationService { get; set; }
        [Inject]
        private IEmployeeService _employeeService { get; set; }
        [Inject]
        private IReportingService _reportingService { get; set; }
        [Inject]
        private ITaskService _taskService { get; set; }
        [Inject]
        private IDomainMapper<Attachment, AttachmentModel> _attachmentModelDomainMapper { get; set; }
        [Inject]
        private IAttestationHelper _attestationHelper { get; set; }
        [Inject]
        private IStorageUtils _storageUtils { get; set; }
        [Inject]
        private Func<User> _getUser { get; set; }
        [Inject]
        private IViewFactory _viewFactory { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Injection has to happen here, because OnViewCreated reads _timeClock and
            // _employeeService right away.
            ServiceInjector.InjectProperties(this);

            if (Arguments != null)
            {
                // _schedule is read later by OnViewCreated for the job name and the toolbar text,
                // and by ClockIn and ChangeTask for the job id.
                var scheduleJson = Arguments.GetString(ScheduleKey);
                if (!string.IsNullOrEmpty(scheduleJson))
                {
                    _schedule = JsonConvert.DeserializeObject<ScheduleEventUIModel>(scheduleJson);
                    _employeeId = _schedule.EmployeeId;
                }

                var selectedTaskJson = Arguments.GetString(SelectedTaskKey);
                _taskCodeChosenInTaskPicker = Arguments.GetBoolean(TaskCodeChosenInTaskPicker);
                // A blank task JSON leaves _selectedTask null, so the picker label shows the
                // tap-to-select placeholder through SetTask.
                if (!string.IsNullOrWhiteSpace(selectedTaskJson))
                {
                    _selectedTask = JsonConvert.DeserializeObject<TaskCode>(selectedTaskJson);
                }
            }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The launchers are registered before any click listener is attached further down, so
            // a click can never reach a launcher that does not exist yet.
            _startCameraPermissionResultLauncher = ActivityResultHelper.RegisterMultiplePermissionCallback(this, OnStartCameraPermissionCallback);
            _requestFileUploadPermissionActivityResultLauncher = ActivityResultHelper.RegisterMultiplePermissionCallback(this, OnRequestFileUploadPermissionCallback);
            _requestOpenGalleryPermissionActivityResultLauncher = ActivityResultHelper.RegisterMultiplePermissionCallback(this, OnRequestOpenGalleryPermissionCallback);
            _uploadFileActivityResultLauncher = ActivityResultHelper.RegisterCallback(this, OnUploadFileCallback);
            _takePictureActivityResultLauncher = ActivityResultHelper.RegisterCallback(this, OnTakePictureCallback);
            _selectTaskLauncher = ActivityResultHelper.RegisterCallback(this, OnSelectTaskCallback);

            view.FindViewById<TextView>(Resource.Id.tvJob).Text = LocalizedStrings.SelectedTask;
            _clockInConfirm = view.FindViewById<Button>(Resource.Id.btnClockInSelected);
            _taskName = view.FindViewById<TextView>(Resource.Id.tvTaskPicker);
            _optionalTaskName = view.FindViewById<TextView>(Resource.Id.tvSelectedTask);
            var notesTitle = view.FindViewById<TextView>(Resource.Id.tvNotesAndAttachments);
            notesTitle.Text = LocalizedStrings.NotesAndAttachments;
            _scroll = view.FindViewById<NestedScrollView>(Resource.Id.svClockIn);
            _notes = view.FindViewById<EditText>(Resource.Id.etNotes);
            _notes.Hint = LocalizedStrings.EnterNotes;

            _taskArea = view.FindViewById<LinearLayout>(Resource.Id.taskArea);
            // The toolbar comes from the hosting Activity, not from this fragment's layout;
            // OnResume hands it to MainActivity.ReplaceToolbar and OnStop restores the original.
            _toolbar = Activity.FindViewById<Toolbar>(Resource.Id.toolbar);
            _attachmentsAdapter = new AttachmentsAdapter();

            // A clocked-out employee sees an orange Clock In button. Any other state gets a blue
            // switch label, because clocking in while already on the clock switches the job or
            // task.
            _currentState = _timeClock[_employeeId];
            if (_currentState is ClockedOutState)
            {
                _clockInConfirm.Text = LocalizedStrings.ClockIn;
                ViewCompat.SetBackgroundTintList(_clockInConfirm, ColorStateList.ValueOf(Utils.GetResourceColor(Context, Resource.Color.gosFadedOrange)));
            }
            else
            {
                _clockInConfirm.Text = LocalizedStrings.SwitchClock;
                ViewCompat.SetBackgroundTintList(_clockInConfirm, ColorStateList.ValueOf(Utils.GetResourceColor(Context, Resource.Color.gosBlue)));
            }
            // A task preselected in the picker shows as plain text. Otherwise the tappable picker
            // is shown, and its clicks reach ChangeTask through OnClick.
            if (_taskCodeChosenInTaskPicker)
            {
                _taskArea.Visibility = ViewStates.Gone;
                _optionalTaskName.Visibility = ViewStates.Visible;
                _optionalTaskName.Text = _selectedTask?.NameTrim;
            }
            else
            {
                _taskArea.Visibility = ViewStates.Visible;
                SetTask(_selectedTask);

                _taskName.SetOnClickListener(this);
                _optionalTaskName.Visibility = ViewStates.Gone;
            }

            var jobName = view.FindViewById<TextView>(Resource.Id.tvSelectedJob);
            jobName.Text = _schedule.JobNameAndNumber;

            var attachmentCollection = view.FindViewById<RecyclerView>(Resource.Id.rvAttachments);
            attachmentCollection.SetAdapter(_attachmentsAdapter);
            attachmentCollection.SetLayoutManager(new LinearLayoutManager(Context));

            var addAttachmentButton = view.FindViewById<Button>(Resource.Id.btnAddAttachments);
            addAttachmentButton.Text = LocalizedStrings.AddAttachment;
            addAttachmentButton.SetOnClickListener(this);

            // The toolbar title formats the schedule's start and end using the signed-in user's
            // date-time format, and the subtitle describes when the event happens.
            _toolbar.Title = ScheduleHelper.CreateScheduleStartEndText(_schedule, _employeeService.User.DateTimeFormat);
            _toolbar.Subtitle = _schedule.GetWhenString();

            _clockInConfirm.SetOnClickListener(this);
        }

        /// <summary>
        /// The picker returns a "TaskId" extra, which defaults to 0 when absent. The id is looked
        /// up through the task service and passed to SetTask, which shows the placeholder when it
        /// receives null.
        /// </summary>
        private void OnSelectTaskCallback(object sender, ActivityResult activityResult)
        {
            if (activityResult.ResultCode == (int)Result.Ok)
            {
                int taskId = activityResult.Data.GetIntExtra("TaskId", 0);
                var task = _taskService.GetTaskById(taskId);
                SetTask(task);
            }
        }

        /// <summary>
        /// The request counts as granted only when the results are non-empty and every entry is
        /// true. A grant opens the system GET_CONTENT chooser for any MIME type, with openable
        /// files and multiple selection allowed.
        /// </summary>
        private void OnRequestFileUploadPermissionCallback(object sender, Dictionary<string, bool> results)
        {
            if (!results.IsNullOrEmpty() && results.All(a => a.Value))
            {
                Intent intent = new Intent(Intent.ActionGetContent);
                intent.SetType("*/*");
                intent.AddCategory(Intent.CategoryOpenable);
                intent.PutExtra(Intent.ExtraAllowMultiple, true);
                _uploadFileActivityResultLauncher.Launch(Intent.CreateChooser(intent, @LocalizedStrings.SelectAFile));
            }
            else
            {
                // On denial the progress dialog is closed, and the storage alert appears only when
                // the helper returns a non-empty list; otherwise the denial passes silently.
                DismissAttachmentProgress();

                var shouldRequestFiles = PermissionHelper.ShouldRequestExternalFilePermissions(this);
                if (!shouldRequestFiles.IsNullOrEmpty())
                {
                    Dialogs.SimpleAlert(Context, @LocalizedStrings.StoragePermissionNeeded, @LocalizedStrings.NeedsPermissionToReadYourFilesToSelectOneToUploadAsAnAttachment).Show();
                }
            }
        }

        /// <summary>
        /// async void callback. Progress is shown first, and any exception inside the try becomes a
        /// long toast with the attachment service's message for that exception.
        /// </summary>
        private async void OnTakePictureCallback(object sender, ActivityResult activityResult)
        {
            ShowAttachmentProgress();
            try
            {
                if (activityResult.ResultCode != (int)Result.Ok)
                {
                    // User canceled
                    Utils.DeleteUri(Context, _cameraOutputUri);
                    DismissAttachmentProgress();
                    return;
                }
                // The Uri may be replaced, based on the file recorded in StartCamera, before being
                // turned into a file and sent to CreateAttachments as a one-element array.
                _cameraOutputUri = Utils.ScanMediaFromFileIfOldVersion(Context, _file, _cameraOutputUri);
                IEnumerable<Attachment> result = await _attachmentService.CreateAttachments(new[] { Utils.GetFileFromUri(_cameraOutputUri, _storageUtils) });
                RefreshAttachments(result);
            }
            catch (Exception ex)
            {
                var msg = _attachmentService.GetExceptionMessage(ex);
                Toast.MakeText(Context, msg, ToastLength.Long).Show();
            }
            // Reached after success or after a caught failure; the cancel branch dismisses the
            // dialog itself before returning.
            DismissAttachmentProgress();
        }

        /// <summary>
        /// A cancelled pick returns before any progress dialog is shown, so there is nothing to
        /// dismiss. Any number of files chosen in the gallery or the file chooser are read from the
        /// result intent and uploaded together.
        /// </summary>
        private async void OnUploadFileCallback(object sender, ActivityResult activityResult)
        {
            if (activityResult.ResultCode != (int)Result.Ok)
            {
                return;
            }
            ShowAttachmentProgress();
            try
            {
                var filesFromIntent = Utils.GetFilesFromIntent(activityResult.Data, _storageUtils);
                IEnumerable<Attachment> response = await _attachmentService.CreateAttachments(filesFromIntent);
                RefreshAttachments(response);
            }
            catch (Exception ex)
            {
                var msg = _attachmentService.GetExceptionMessage(ex);
                Toast.MakeText(Context, msg, ToastLength.Long).Show();
            }
            DismissAttachmentProgress();
        }

        /// <summary>
        /// A grant launches the same multi-select image pick on external MediaStore images that
        /// OpenGallery uses; a denial mirrors the file-upload denial handling.
        /// </summary>
        private void OnRequestOpenGalleryPermissionCallback(object sender, Dictionary<string, bool> results)
        {
            if (results.All(a => a.Value))
            {
                Intent intent = new Intent(Intent.ActionPick, Android.Provider.MediaStore.Images.Media.ExternalContentUri);
                intent.PutExtra(Intent.ExtraAllowMultiple, true);
                _uploadFileActivityResultLauncher.Launch(intent);
            }
            else
            {
                DismissAttachmentProgress();

                var shouldRequestFiles = PermissionHelper.ShouldRequestExternalFilePermissions(this);
                if (!shouldRequestFiles.IsNullOrEmpty())
                {
                    Dialogs.SimpleAlert(Context, @LocalizedStrings.StoragePermissionNeeded, @LocalizedStrings.NeedsPermissionToReadYourFilesToSelectOneToUploadAsAnAttachment).Show();
                }
            }
        }

        /// <summary>
        /// Granted results start the camera. On denial up to two alerts can appear, one for the
        /// camera and one for storage, each only when its helper returns a non-empty list.
        /// </summary>
        private void OnStartCameraPermissionCallback(object sender, Dictionary<string, bool> results)
        {
            if (!results.IsNullOrEmpty() && results.All(a => a.Value))
            {
                StartCamera();
            }
            else
            {
                DismissAttachmentProgress();

                var shouldRequestCamera = PermissionHelper.ShouldRequestCameraPermissions(this);
                if (!shouldRequestCamera.IsNullOrEmpty())
                {
                    Dialogs.SimpleAlert(Context, @LocalizedStrings.CameraPermissionNeeded, @LocalizedStrings.PerssionToCamera).Show();
                }

                var shouldRequestFiles = PermissionHelper.ShouldRequestExternalFilePermissions(this);
                if (!shouldRequestFiles.IsNullOrEmpty())
                {
                    Dialogs.SimpleAlert(Context, @LocalizedStrings.StoragePermissionNeeded, @LocalizedStrings.NeedsPermissionToSaveThePictureToYourDevice).Show();
                }
            }
        }

        /// <summary>
        /// The layout is inflated without attaching it to the container, because the fragment
        /// manager attaches the returned view itself.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            HasOptionsMenu = false;
            var view = inflater.Inflate(Resource.Layout.ScheduleDetailsClockInView, container, false);
            return view;
        }

        /// <summary>
        /// Pairs with OnResume: the activity's own toolbar is restored and the keyboard opened by
        /// the notes field is hidden when this screen stops.
        /// </summary>
        public override void OnStop()
        {
            var mainActivity = Activity as MainActivity;
            if (mainActivity != null)
            {
                mainActivity.RestoreToolbar();
            }
            _notes.DismissKeyboard(Activity);
            base.OnStop();
        }

        /// <summary>
        /// The fragment's toolbar is swapped in only when hosted by MainActivity; OnStop undoes the
        /// swap.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            var mainActivity = Activity as MainActivity;
            if (mainActivity != null)
            {
                mainActivity.ReplaceToolbar(_toolbar, Resource.Drawable.main_header);
                _toolbar.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Reports low memory under this fragment's name, in addition to the base handling.
        /// </summary>
        public override void OnLowMemory()
        {
            base.OnLowMemory();
            _reportingService.LowMemory(nameof(ScheduleDetailsClockInFragment));
        }

        /// <summary>
        /// async void so the clock-in flow can be awaited; ids other than the three listened views
        /// are ignored.
        /// </summary>
        async void View.IOnClickListener.OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.btnAddAttachments:
                    {
                        AddAttachment();
                        break;
                    }
                case Resource.Id.tvTaskPicker:
                    ChangeTask();
                    break;
                case Resource.Id.btnClockInSelected:
                    await ClockIn();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds a three-item action sheet. The camera and file items first ask the helper which
        /// permissions are missing; the camera check also includes the Camera permission. A
        /// non-empty list launches the matching permission request, and an empty list starts the
        /// action at once.
        /// </summary>
        private void AddAttachment()
        {
            var actionSheetItemTakePicture = new Dialogs.ActionSheetItem()
            {
                Icon = Resource.Drawable.ic_camera,
                Text = LocalizedStrings.TakePicture,
                Callback = () =>
                {
                    var shouldRequestPermissions = PermissionHelper.CheckSelfExternalFilePermissions(Context, new[] { Manifest.Permission.Camera });
                    if (!shouldRequestPermissions.IsNullOrEmpty())
                    {
                        _startCameraPermissionResultLauncher.Launch(shouldRequestPermissions.ToArray());
                    }
                    else
                    {
                        StartCamera();
                    }
                }
            };

            var actionSheetItemOpenGallery = new Dialogs.ActionSheetItem()
            {
                Icon = Resource.Drawable.ic_attachment,
                Text = LocalizedStrings.OpenGallery,
                Callback = () =>
                {
                    OpenGallery();
                }
            };

            var actionSheetItemUploadExisting = new Dialogs.ActionSheetItem()
            {
                Icon = Resource.Drawable.upload_attachment,
                Text = LocalizedStrings.AddFiles,
                Callback = () =>
                {
                    var shouldRequestPermissions = PermissionHelper.CheckSelfExternalFilePermissions(Context);
                    if (!shouldRequestPermissions.IsNullOrEmpty())
                    {
                        _requestFileUploadPermissionActivityResultLauncher.Launch(shouldRequestPermissions.ToArray());
                    }
                    else
                    {
                        StartFileUpload();
                    }
                }
            };

            var dialog = Dialogs.IconActionSheet(Context, LocalizedStrings.UploadAttachment, actionSheetItemTakePicture,
                actionSheetItemOpenGallery, actionSheetItemUploadExisting);
            dialog.Show();
        }

        /// <summary>
        /// Any exception from the permission check or the launch is reported and shown as a generic
        /// error alert, instead of escaping the action-sheet callback.
        /// </summary>
        private void OpenGallery()
        {
            try
            {
                var shouldRequestPermissions = PermissionHelper.CheckSelfExternalFilePermissions(Context);
                if (!shouldRequestPermissions.IsNullOrEmpty())
                {
                    _requestOpenGalleryPermissionActivityResultLauncher.Launch(shouldRequestPermissions.ToArray());
                }
                else
                {
                    Intent intent = new Intent(Intent.ActionPick, Android.Provider.MediaStore.Images.Media.ExternalContentUri);
                    intent.PutExtra(Intent.ExtraAllowMultiple, true);
                    _uploadFileActivityResultLauncher.Launch(intent);
                }
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);

                Dialogs.GenericErrorAlert(Context).Show();
            }
        }

        /// <summary>
        /// The picker result arrives in OnUploadFileCallback, the same callback used by the
        /// gallery.
        /// </summary>
        private void StartFileUpload()
        {
            Intent intent = new Intent(Intent.ActionGetContent);
            intent.SetType("*/*");
            intent.PutExtra(Intent.ExtraAllowMultiple, true);
            intent.AddCategory(Intent.CategoryOpenable);
            _uploadFileActivityResultLauncher.Launch(Intent.CreateChooser(intent, @LocalizedStrings.SelectAFile));
        }

        /// <summary>
        /// Utils builds the camera intent with a MediaStore.ExtraOutput Uri and an "output_file"
        /// extra. Both are stored before the launch because OnTakePictureCallback needs them after
        /// the camera returns.
        /// </summary>
        private void StartCamera()
        {
            Intent intent = Utils.GetIntentWithFileForOpenCamera(Context);
            _cameraOutputUri = (Android.Net.Uri)IntentHelper.GetParcelableExtraCompat(intent, MediaStore.ExtraOutput, Java.Lang.Class.FromType(typeof(Android.Net.Uri)));
            _file = (Java.IO.File)IntentHelper.GetSerializableExtraCompat(intent, "output_file", Java.Lang.Class.FromType(typeof(Java.IO.File)));
            _takePictureActivityResultLauncher.Launch(intent);
        }

        /// <summary>
        /// Any existing dialog is dismissed first so its reference isn't overwritten while it is
        /// still on screen.
        /// </summary>
        private void ShowAttachmentProgress()
        {
            if (_attachmentProgress != null)
            {
                _attachmentProgress.Dismiss();
            }
            _attachmentProgress = Dialogs.IndeterminateProgress(Context, @LocalizedStrings.UploadAttachment, null);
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

        /// <summary>
        /// The picker is limited to the tasks of the schedule's job, and its result arrives in
        /// OnSelectTaskCallback.
        /// </summary>
        private void ChangeTask()
        {
            var intent = TaskPickerActivity.CreateIntentForTasksByJob(Context, _schedule.JobId);
            _selectTaskLauncher.Launch(intent);
        }

        /// <summary>
        /// The button is disabled at the start to block repeated taps while checks and awaits run;
        /// the early exits that re-enable it let the user try again.
        /// </summary>
        private async Task ClockIn()
        {
            _clockInConfirm.Enabled = false;

            // With no task chosen, the view scrolls to the top where the picker is and a toast
            // asks for a task.
            if (_selectedTask == null)
            {
                _scroll.ScrollTo(0, 0);
                Toast.MakeText(Context, @LocalizedStrings.PleaseSelectATask, ToastLength.Long).Show();
                _clockInConfirm.Enabled = true;
                return;
            }

            // Location checks run only when the employee's permissions require location services.
            // Fine and background location are both tested, and the permission-details screen is
            // pushed only when background location is also required and at least one permission is
            // denied.
            if (_employeeService.Permissions.LocationServicesRequired)
            {
                string[] permissions = { Manifest.Permission.AccessFineLocation, Manifest.Permission.AccessBackgroundLocation };
                var missingPermissionsList = PermissionHelper.FilterForDeniedSelfCheckPermissions(Context, permissions);
                if (_employeeService.Permissions.LocationInBackground && !missingPermissionsList.IsNullOrEmpty())
                {
                    if (!(_getUser() is AuthenticatedUser authenticatedUser))
                    {
                        return;
                    }
                    else
                    {
                        // For example, user permissions with LocationServicesRequired true give
                        // PermissionType.Location, and false gives BackgroundLocation; the
                        // GPS-tracking and required flags are copied as they are.
                        var permissionParams = new PermissionDetailsParams
                        {
                            PermissionType = authenticatedUser.Permissions.LocationServicesRequired ? PermissionType.Location : PermissionType.BackgroundLocation,
                            ShowBackButton = true,
                            IsGPSTrakEnabled = authenticatedUser.Permissions.GpsTrakEnabled,
                            IsLocationRequired = authenticatedUser.Permissions.LocationServicesRequired
                        };
                        var view = _viewFactory.GetView<IPermissionDetailsView>(permissionParams);
                        var fragment = view as PermissionDetailsIndexFragment;
                        NavigationHelper.Push(fragment, "permission_details", LocalizedStrings.PermissionDetails, null, true);
                        _clockInConfirm.Enabled = true;
                        return;
                    }
                }

                // Permissions can be granted while device location is switched off, so that case
                // gets its own alert.
                if (!_locationService.CurrentlyEnabled)
                {
                    Dialogs.SimpleAlert(Context, @LocalizedStrings.EnableLocations, @LocalizedStrings.PermissionLocation).Show();
                    _clockInConfirm.Enabled = true;
                    return;
                }
            }

            // The message comes from the snapshot taken when the view was created: Clocking In for
            // a clocked-out employee, Switching otherwise.
            string progressMessage = _currentState is ClockedOutState ? @LocalizedStrings.ClockingIn : @LocalizedStrings.Switching;
            // The dialog is created here but shown only after validation, so the job, duplicate
            // and attestation alerts never sit behind it.
            var progress = Dialogs.IndeterminateProgress(Context, progressMessage);
            try
            {
                // The job lookup runs on a thread-pool thread through Task.Run, keeping the UI
                // thread free; the await resumes on the UI context for the dialogs that follow.
                var job = await Task.Run(() => _jobService.GetJob(_schedule.JobId));
                if (job == null)
                {
                    Dialogs.SimpleAlert(Context, @LocalizedStrings.JobNotFound, @LocalizedStrings.TheSelectedJobIsNotFoundOnThisDevicePleaseTryingSyncingThisPhoneToGetAnyNewUpdatesAvailable).Show();
                    _clockInConfirm.Enabled = true;
                    return;
                }

                // A fresh read rather than _currentState. Only a ClockEventEmployeeState carries a
                // current clock event, so any other state skips the duplicate and attestation
                // checks.
                var currentState = _timeClock[_employeeId];
                var clockEventState = currentState as ClockEventEmployeeState;
                if (clockEventState != null)
                {
                    // For example, being clocked into job 12 with task 5 while selecting job 12
                    // with task 5 shows this alert; selecting task 6 continues to the switch.
                    if (clockEventState.ClockEvent.JobId == job.JobId &&
                        clockEventState.ClockEvent.TaskId == _selectedTask.TaskId)
                    {
                        Dialogs.SimpleAlert(Context, @LocalizedStrings.SwitchJobOrTask, @LocalizedStrings.YouAreAlreadyClockedInToTheSelectedJobAndTaskPleaseSelectADifferentJobOrTaskAfterPressingTheButtonToSwitch).Show();
                        _clockInConfirm.Enabled = true;
                        return;
                    }

                    // The attestation responses for leaving the current clock event must succeed;
                    // false aborts without clocking.
                    var response = await _attestationHelper.GetResponsesForSwitch(clockEventState.ClockEvent, job.JobId);
                    if (!response)
                    {
                        _clockInConfirm.Enabled = true;
                        return;
                    }
                }

                progress.Show();
                // The adapter's models are mapped back to domain attachments, with FileType
                // becoming Type. The result is null when the adapter holds no list, and Select is
                // lazy, so the mapping runs when the time clock enumerates it.
                IEnumerable<Attachment> attachments = _attachmentsAdapter.Attachments
                    ?.Select(a => new Attachment
                    {
                        AttachmentId = a.AttachmentId,
                        BlobName = a.BlobName,
                        BlobUrl = a.BlobUrl,
                        DateCreated = a.DateCreated,
                        FileName = a.FileName,
                        LocalPath = a.LocalPath,
                        SizeBytes = a.SizeBytes,
                        Type = a.FileType
                    });

                _reportingService.Event("Clocked in from Scheduler");
                // The clock event is tagged with the Scheduler source cast to byte, along with the
                // raw notes text and the mapped attachments, for the signed-in user's employee id.
                await _timeClock.ClockIn(_employeeService.User.EmployeeId, job, _selectedTask, (byte)ClockEventSource.Scheduler, _notes.Text, null, attachments);
                progress.Dismiss();
                _clockInConfirm.Enabled = true;

                // After popping to root, a MainActivity host resets its root directly. Any other
                // host is restarted on the UI thread with a new-startup intent flagged
                // "SetToRootFromScheduleClockIn", and the current activity is finished.
                NavigationHelper.PopToRoot();
                var mainActivity = Activity as MainActivity;
                if (mainActivity != null)
                {
                    mainActivity.SetRoot(null);
                }
                else
                {
                    Activity?.RunOnUiThread(() =>
                    {
                        var i = MainActivity.CreateIntentForNewStartup(Activity);
                        i.PutExtra("SetToRootFromScheduleClockIn", true);
                        StartActivity(i);
                        Activity?.Finish();
                    });
                }

                // The state is read again after clocking. A ClockedInState picks the switched or
                // clocked-in toast from its Switched flag; any other state shows no toast.
                var newState = _timeClock[_employeeId];
                var clockedInState = newState as ClockedInState;
                if (clockedInState != null)
                {
                    if (clockedInState.Switched)
                    {
                        Toast.MakeText(Context, @LocalizedStrings.SwitchedClock, ToastLength.Long).Show();
                    }
                    else
                    {
                        Toast.MakeText(Context, @LocalizedStrings.ClockedIn, ToastLength.Long).Show();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the flow is reported, the button is re-enabled, the progress
                // dialog is dismissed and a short generic error toast is shown.
                _reportingService.HandledException(ex);
                _clockInConfirm.Enabled = true;
                progress.Dismiss();
                Toast.MakeText(Context, @LocalizedStrings.SorryButAnErrorHasOccurred, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Stores the task and updates the picker label; null shows the tap-to-select placeholder.
        /// </summary>
        private void SetTask(TaskCode task)
        {
            _selectedTask = task;
            _taskName.Text = task == null ? @LocalizedStrings.BracketTapToSelectTaskBracket : _selectedTask.NameTrim;
        }

        /// <summary>
        /// Appends rather than replaces: a null or empty adapter list takes the new items directly,
        /// otherwise the existing items are concatenated with the newly mapped ones, so 2 existing
        /// and 3 new give 5. The attachments argument must not be null, because Select is called on
        /// it.
        /// </summary>
        private void RefreshAttachments(IEnumerable<Attachment> attachments)
        {
            if (_attachmentsAdapter.Attachments.IsNullOrEmpty())
            {
                _attachmentsAdapter.Attachments = attachments.Select(a => _attachmentModelDomainMapper.MapToModel(a));
            }
            else
            {
                var newAttachments = _attachmentsAdapter.Attachments.Concat(attachments.Select(a => _attachmentModelDomainMapper.MapToModel(a)));
                _attachmentsAdapter.Attachments = newAttachments;
            }
        }
    }
}
