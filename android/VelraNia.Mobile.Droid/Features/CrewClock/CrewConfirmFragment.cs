/*
 * Shows the crew clock confirmation screen, with job, task, notes, attachments and a confirm
 * button, and lets the user attach photos, gallery images or files before confirming. User actions
 * are published as observables from one CrewConfirmViewSubjects instance, and whoever consumes
 * ICrewClockConfirmView calls back into the display methods to update labels, load attachments,
 * navigate or start a picker. The attachment flow runs from an add tap, through the permission
 * check or request, to the bottom sheet and then to the camera, gallery or file picker. Each
 * picker returns through an activity result callback, which pushes FileSelectionResult values into
 * OnAttachmentAdded. OnCreateView must run before OnViewReady: the first injects services and
 * registers the result launchers, and the second creates the subjects that every observable and
 * click handler uses.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.Core.View;
using Google.Android.Material.BottomSheet;
using Java.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Common.Attachments;
using VelraNia.Mobile.Droid.Features.TimeTracking;
using VelraNia.Mobile.Droid.Features.TimeTracking.Notes;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Helpers;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Storage;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Attachments;
using VelraNia.Mobile.UI.CrewClock;
using VelraNia.Mobile.UI.TimeTracking;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;
using VelraNia.Mobile.UI.TimeTracking.Notes;
using static VelraNia.Mobile.Droid.Common.Utils;
using Dialogs = VelraNia.Mobile.Droid.Common.Dialogs;

namespace VelraNia.Mobile.Droid.Features.CrewClock
{
    public class CrewClockConfirmFragment : DrivenFragment, ICrewClockConfirmView
    {
        private const bool EnableClickEventForIndividualAttachment = true;
        /// <summary>
        /// Tag under which the attachments grid is added to the child fragment manager;
        /// LoadAttachments looks it up to decide whether the held grid instance must be disposed
        /// before it is replaced.
        /// </summary>
        private const string AttachmentTag = "AttachmentsFragmentDynamic";

        /// <summary>
        /// Created in OnViewReady; every interface observable below dereferences it, so subscribing
        /// before the view is ready throws a NullReferenceException.
        /// </summary>
        private CrewConfirmViewSubjects _confirmViewSubjects;
        /// <summary>
        /// Replaced on every ShowLoading call, so HideLoading only ever hides the most recently
        /// shown dialog.
        /// </summary>
        private AlertDialog _progressDialog;
        private Button _clockInButton;
        private TextView _notesText;
        private TextView _notesEditLabel;
        private TextView _taskText;
        private TextView _jobText;
        private LinearLayout _attachmentLayout;
        private FrameLayout _attachmentContainer;
        private LinearLayout _jobLayout;
        private LinearLayout _taskLayout;
        private BottomSheetDialog _addAttachmentBottomSheet;
        /// <summary>
        /// Set by TakePicture from the camera intent's extras and read back in
        /// OnTakePictureCallback, because the photo result arrives in a separate callback that has
        /// no other way to find the file.
        /// </summary>
        private Android.Net.Uri _cameraOutputUri;
        private File _cameraOutputFile;
        /// <summary>
        /// Grid currently placed in the attachment container; kept so it can be disposed when
        /// LoadAttachments swaps in a new one.
        /// </summary>
        private AttachmentsGridViewFragment _attachmentsFrag;

        /// <summary>
        /// Registered in OnCreateView; the permission launcher reports to
        /// OnMultiplePermissionCallback, and the other two report to the file and camera callbacks.
        /// </summary>
        private ActivityResultLauncher _multiplePermissionActivityResultLauncher;
        private ActivityResultLauncher _uploadFileActivityResultLauncher;
        private ActivityResultLauncher _takePictureActivityResultLauncher;

        /// <summary>
        /// Injected properties are filled by InjectProperties at the start of OnCreateView and are
        /// null before that.
        /// </summary>
        [Inject]
        private IViewFactory _viewFactory { get; set; }

        [Inject]
        private IReportingService _reportingService { get; set; }

        [Inject]
        private IStorageUtils _storageUtils { get; set; }

        /// <summary>
        /// Every explicit interface observable forwards to a subject, so a consumer's subscription
        /// sees the values the click handlers and callbacks push through OnNext.
        /// </summary>
        IObservable<object> ICrewClockConfirmView.AddNotesTapped =>
            _confirmViewSubjects.EditNotesTapSub;

        IObservable<string> ICrewClockConfirmView.NotesAdded => _confirmViewSubjects.NotesAddedSub;

        IObservable<object> ICrewClockConfirmView.AddAttachmentsTapped =>
            _confirmViewSubjects.AddAttachmentsTapSub;

        IObservable<object> ICrewClockConfirmView.ConfirmTapped => _confirmViewSubjects.ConfirmTapSub;

        IObservable<AttachmentModel> ICrewClockConfirmView.OnAttachmentTapped => _confirmViewSubjects.OnAttachmentTapped;

        IObservable<object> ICrewClockConfirmView.TakePictureTapped =>
            _confirmViewSubjects.TakePictureTapped;

        IObservable<object> ICrewClockConfirmView.AddFilesTapped =>
            _confirmViewSubjects.AddFilesTapped;

        IObservable<object> ICrewClockConfirmView.OpenGalleryTapped =>
            _confirmViewSubjects.OpenGalleryTapped;

        IObservable<IEnumerable<FileSelectionResult>> ICrewClockConfirmView.OnAttachmentAdded =>
            _confirmViewSubjects.OnAttachmentAdded;

        /// <summary>
        /// Carries true when no required permission is missing, as computed by CheckPermissions.
        /// </summary>
        IObservable<bool> ICrewClockConfirmView.PermissionStatusResult => _confirmViewSubjects.PermissionStatusResult;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Injection comes first so that _storageUtils and _reportingService are set before any
            // launcher callback can use them.
            VelraNia.Mobile.Services.ServiceInjector.InjectProperties(this);

            // AndroidX requires activity result launchers to be registered before the fragment is
            // started, so they are set up here rather than when a picker is opened.
            _multiplePermissionActivityResultLauncher =
                ActivityResultHelper.RegisterMultiplePermissionCallback(this, OnMultiplePermissionCallback);
            _uploadFileActivityResultLauncher = ActivityResultHelper.RegisterCallback(this, OnUploadFileCallback);
            _takePictureActivityResultLauncher = ActivityResultHelper.RegisterCallback(this, OnTakePictureCallback);

            // attachToRoot is false because the fragment manager attaches the returned view
            // itself.
            return inflater.Inflate(Resource.Layout.fragment_crew_edit_confirm, container, false);
        }

        private void OnTakePictureCallback(object sender, AndroidX.Activity.Result.ActivityResult activityResult)
        {
            try
            {
                HideAttachmentBottomSheet();

                // A cancelled or failed capture passes the reserved output Uri to DeleteUri, so no
                // placeholder for an untaken photo is kept.
                if (activityResult.ResultCode != (int)Result.Ok)
                {
                    DeleteUri(Context, _cameraOutputUri);
                    return;
                }

                // The returned Uri replaces the stored one, and the photo is then resolved from
                // that value.
                _cameraOutputUri = ScanMediaFromFileIfOldVersion(Context, _cameraOutputFile, _cameraOutputUri);

                var fileSelectionResult = GetFileFromUri(_cameraOutputUri, _storageUtils);

                // OnAttachmentAdded carries a sequence, so the single photo is wrapped in a
                // one-element array to match what the file and gallery paths send.
                _confirmViewSubjects.OnAttachmentAdded.OnNext(new[] { fileSelectionResult });
            }
            catch (global::System.Exception e)
            {
                // Errors are reported and swallowed, so a failed capture adds nothing and does not
                // crash the screen.
                _reportingService.HandledException(e);
            }
        }

        /// <summary>
        /// Shared by AddFiles and OpenGallery; both request multiple selection, so the result
        /// intent may hold several items and is resolved into a sequence.
        /// </summary>
        private void OnUploadFileCallback(object sender, AndroidX.Activity.Result.ActivityResult activityResult)
        {
            if (activityResult.ResultCode != (int)Result.Ok)
            {
                return;
            }

            var intent = activityResult.Data;
            var fileSelectionResult = GetFilesFromIntent(intent, _storageUtils);

            _confirmViewSubjects.OnAttachmentAdded.OnNext(fileSelectionResult);
        }

        private void OnMultiplePermissionCallback(object sender, Dictionary<string, bool> results)
        {
            // The add-attachment tap is replayed only when the result is non-empty and every
            // permission was granted. For example, {camera: true, storage: false} ends silently,
            // so the user must tap again.
            if (!results.IsNullOrEmpty() && results.All(a => a.Value))
            {
                Activity.RunOnUiThread(() =>
                {
                    _confirmViewSubjects.AddAttachmentsTapSub.OnNext(this);
                });
            }
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);

            // Subjects are created before any listener is attached so that the handlers and the
            // interface observables share this one instance.
            _confirmViewSubjects = new CrewConfirmViewSubjects();
            _clockInButton = view.FindViewById<Button>(Resource.Id.clock_in_button);

            var addAttachmentText = view.FindViewById<TextView>(Resource.Id.addAttachmentText);
            addAttachmentText.Text = LocalizedStrings.AddAnAttachmentDotDotDot;

            _notesEditLabel = view.FindViewById<TextView>(Resource.Id.notesLabel);
            _notesText = view.FindViewById<TextView>(Resource.Id.notesValue);
            _taskText = view.FindViewById<TextView>(Resource.Id.taskValue);
            _jobText = view.FindViewById<TextView>(Resource.Id.jobValue);
            _attachmentLayout = view.FindViewById<LinearLayout>(Resource.Id.attachmentlayout);
            _attachmentContainer = view.FindViewById<FrameLayout>(Resource.Id.attachmentContainer);
            _jobLayout = view.FindViewById<LinearLayout>(Resource.Id.jobLayout);
            _taskLayout = view.FindViewById<LinearLayout>(Resource.Id.taskLayout);

            view.FindViewById<TextView>(Resource.Id.jobText).Text = LocalizedStrings.Job;
            view.FindViewById<TextView>(Resource.Id.taskText).Text = LocalizedStrings.Task;
            view.FindViewById<TextView>(Resource.Id.notesText).Text = LocalizedStrings.Notes;
            view.FindViewById<TextView>(Resource.Id.attachmentText).Text = LocalizedStrings.Attachments;

            // Tap payloads are typed as object and act only as signals; the clicked view or the
            // fragment itself is passed.
            _clockInButton.SetOnClickListener(new OnClickListener(v =>
            {
                _confirmViewSubjects.ConfirmTapSub.OnNext(v);
            }));

            addAttachmentText.SetOnClickListener(
                new OnClickListener(v => { _confirmViewSubjects.AddAttachmentsTapSub.OnNext(this); })
            );

            _notesEditLabel.SetOnClickListener(new OnClickListener(v =>
            {
                _confirmViewSubjects.EditNotesTapSub.OnNext(v);
            }));

            // The bottom sheet is built once per view, after the subjects exist, because its click
            // handlers push into them.
            SetupAddAttachmentBottomSheet();
        }

        public override void OnError(string message)
        {
            Dialogs.ErrorAlert(Context, message).Show();
        }

        void ICrewClockConfirmView.ActionButton(string actionName, bool isClockIn)
        {
            Activity?.RunOnUiThread(() =>
            {
                _clockInButton.SetText(actionName, TextView.BufferType.Normal);
                // Green marks a clock-in action and red any other; the tint is set through
                // ViewCompat so it applies to the button's background.
                var color = isClockIn ? Resource.Color.green : Resource.Color.red;
                ViewCompat.SetBackgroundTintList(_clockInButton, ColorStateList.ValueOf(GetResourceColor(Context, color)));
                _clockInButton.Visibility = ViewStates.Visible;
            });
        }

        void ICrewClockConfirmView.ShowLoading(string message)
        {
            // A new dialog is created on each call, so HideLoading must come after ShowLoading,
            // since the field is null until the first call.
            _progressDialog = Mobile.Droid.Common.Dialogs.IndeterminateProgress(Context, message);
            _progressDialog.Show();
        }

        void ICrewClockConfirmView.HideLoading()
        {
            _progressDialog.Hide();
        }

        void ICrewClockConfirmView.OpenNotesView(NotesParams notesParam)
        {
            // The factory result is cast to NotesEditFragment and pushed onto the navigation stack
            // with the Notes title.
            var notesFrag = _viewFactory.GetView<INotesView>(notesParam) as NotesEditFragment;
            NavigationHelper.Push(notesFrag!, "notes_edit_view", LocalizedStrings.Notes);
        }

        void ICrewClockConfirmView.ShowAttachmentSelector(bool show)
        {
            _attachmentLayout.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
        }

        void ICrewClockConfirmView.PopToCrewClockIndexView()
        {
            NavigationHelper.PopToRoot();
        }

        void ICrewClockConfirmView.UpdateNotesLabel(string notes)
        {
            Activity.RunOnUiThread(() =>
            {
                // Null or empty notes hide only the value text, while empty job or task names
                // below hide the whole row.
                _notesText.Visibility = string.IsNullOrEmpty(notes) ? ViewStates.Gone : ViewStates.Visible;
                _notesText.Text = notes;
            });
        }

        void ICrewClockConfirmView.UpdateJobLabel(string jobName)
        {
            Activity.RunOnUiThread(() =>
            {
                _jobLayout.Visibility = string.IsNullOrEmpty(jobName) ? ViewStates.Gone : ViewStates.Visible;
                _jobText.Text = jobName;
            });
        }

        void ICrewClockConfirmView.UpdateTaskLabel(string taskName)
        {
            Activity?.RunOnUiThread(() =>
            {
                _taskLayout.Visibility = string.IsNullOrEmpty(taskName) ? ViewStates.Gone : ViewStates.Visible;
                _taskText.Text = taskName;
            });
        }

        void ICrewClockConfirmView.ShowSuccess(string message)
        {
            Activity?.RunOnUiThread(() => { Dialogs.SimpleAlert(Context, LocalizedStrings.Success, message).Show(); });
        }

        void ICrewClockConfirmView.PopToConfirmView()
        {
            // Removes two screens from the navigation stack at once.
            NavigationHelper.Pop(2);
        }

        private void SetupAddAttachmentBottomSheet()
        {
            try
            {
                // Inflated with a null root because the BottomSheetDialog supplies its own
                // container through SetContentView.
                var bottomSheetView = LayoutInflater.Inflate(Resource.Layout.widget_add_attachment_bottom_sheet, null);
                var takePictureTextView = bottomSheetView.FindViewById<TextView>(Resource.Id.btmTakePicture);
                var openGalleryTextView = bottomSheetView.FindViewById<TextView>(Resource.Id.btmOpenGallery);
                var addFilesTextView = bottomSheetView.FindViewById<TextView>(Resource.Id.btmAddFiles);

                _addAttachmentBottomSheet = new BottomSheetDialog(Context);
                _addAttachmentBottomSheet.SetContentView(bottomSheetView);

                takePictureTextView.SetOnClickListener(new OnClickListener(tv =>
                {
                    _confirmViewSubjects.TakePictureTapped.OnNext(this);
                }));

                openGalleryTextView.SetOnClickListener(new OnClickListener(tv =>
                {
                    _confirmViewSubjects.OpenGalleryTapped.OnNext(this);
                }));

                addFilesTextView.SetOnClickListener(new OnClickListener(tv =>
                {
                    _confirmViewSubjects.AddFilesTapped.OnNext(this);
                }));

                takePictureTextView.Text = LocalizedStrings.TakePicture;
                openGalleryTextView.Text = LocalizedStrings.OpenGallery;
                addFilesTextView.Text = LocalizedStrings.AddFiles;
            }
            catch (global::System.Exception e)
            {
                // A failure here is only reported, so the sheet may stay unset and the attachment
                // options would then be unavailable.
                _reportingService.HandledException(e);
            }
        }

        private void ShowAttachmentBottomSheet()
        {
            // The IsShowing check keeps repeated taps from showing the sheet twice; Create is
            // called before Show.
            if (!_addAttachmentBottomSheet.IsShowing)
            {
                _addAttachmentBottomSheet.Create();
                _addAttachmentBottomSheet.Show();
            }
        }

        private void HideAttachmentBottomSheet()
        {
            // Each picker path calls this first so the sheet is closed before the external
            // activity appears.
            if (_addAttachmentBottomSheet.IsShowing)
            {
                _addAttachmentBottomSheet.Dismiss();
            }
        }

        public void UpdateNotesEditLabel(string editNotesText)
        {
            Activity?.RunOnUiThread(() => { _notesEditLabel.Text = editNotesText; });
        }

        public void LoadAttachments(IEnumerable<AttachmentModel> attachments)
        {
            Activity?.RunOnUiThread(() =>
            {
                try
                {
                    // A null or empty list hides the container and leaves any existing grid
                    // fragment untouched.
                    if (attachments.IsNullOrEmpty())
                    {
                        _attachmentContainer.Visibility = ViewStates.Gone;
                        return;
                    }

                    var fragment = ChildFragmentManager.FindFragmentByTag(AttachmentTag);
                    // If a grid is already attached under the tag, the held instance is disposed
                    // before a new one replaces it.
                    if (fragment != null)
                    {
                        _attachmentsFrag?.Dispose();
                        _attachmentsFrag = null;
                    }

                    _attachmentsFrag = AttachmentsGridViewFragment.CreateInstance(attachments, true);

                    _attachmentContainer.Visibility = ViewStates.Visible;

                    // The grid's tap subject is wired before the transaction commits, so taps on
                    // individual attachments reach OnAttachmentTapped.
                    _attachmentsFrag.AttachmentTapSub = _confirmViewSubjects.OnAttachmentTapped;

                    // Replace swaps out any previous grid in the container under the same tag, so
                    // only one grid is attached at a time.
                    ChildFragmentManager.BeginTransaction()
                        .SetTransition(AndroidX.Fragment.App.FragmentTransaction.TransitFragmentOpen)
                        .Replace(Resource.Id.attachmentContainer, _attachmentsFrag, AttachmentTag)
                        .Commit();
                }
                catch (global::System.Exception e)
                {
                    _reportingService.HandledException(e);
                }
            });
        }

        public void OpenAttachmentIndex(int localClockEventId)
        {
            // The attachment index is resolved from the local clock event id and pushed with the
            // Attachments title.
            var attachmentIndexFragment = _viewFactory.GetView<IAttachmentIndexView>(localClockEventId) as AttachmentIndexFragment;
            NavigationHelper.Push(attachmentIndexFragment, "attachment_index", LocalizedStrings.Attachments);
        }

        /// <summary>
        /// Returns an already completed task; the photo itself arrives later through
        /// OnTakePictureCallback.
        /// </summary>
        public Task TakePicture()
        {
            try
            {
                HideAttachmentBottomSheet();
                var takePictureIntent = GetIntentWithFileForOpenCamera(Context);
                // The helper-built intent carries the output Uri and an "output_file" extra. Both
                // are read back into fields before launch so the callback can locate and resolve
                // the captured image.
                _cameraOutputUri = IntentHelper.GetParcelableExtraCompat(takePictureIntent, MediaStore.ExtraOutput, Java.Lang.Class.FromType(typeof(Android.Net.Uri))) as Android.Net.Uri;
                _cameraOutputFile = IntentHelper.GetSerializableExtraCompat(takePictureIntent, "output_file", Java.Lang.Class.FromType(typeof(Java.IO.File))) as Java.IO.File;

                _takePictureActivityResultLauncher.Launch(takePictureIntent);
            }
            catch (global::System.Exception e)
            {
                _reportingService.HandledException(e);
            }

            return Task.CompletedTask;
        }

        public void AddFiles()
        {
            HideAttachmentBottomSheet();
            var fileManagerIntent = new Intent(Intent.ActionGetContent);
            fileManagerIntent.SetType("*/*");
            fileManagerIntent.AddCategory(Intent.CategoryOpenable);
            fileManagerIntent.PutExtra(Intent.ExtraAllowMultiple, true);

            _uploadFileActivityResultLauncher.Launch(fileManagerIntent);
        }

        public Task OpenGallery()
        {
            Activity?.RunOnUiThread(() =>
            {
                HideAttachmentBottomSheet();
                // PICK on the external images collection opens the gallery; it runs on the UI
                // thread and reports through the same callback as AddFiles.
                var galleryIntent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
                galleryIntent.PutExtra(Intent.ExtraAllowMultiple, true);

                _uploadFileActivityResultLauncher.Launch(galleryIntent);
            });
            return Task.CompletedTask;
        }

        public void CheckPermissions()
        {
            // Emits true when the helper returns no missing permissions and false otherwise. It
            // never requests anything; that is left to AskPermissionsRequired.
            var neededPermissions = PermissionHelper.CheckSelfExternalFilePermissions(Context, Android.Manifest.Permission.Camera);
            _confirmViewSubjects.PermissionStatusResult.OnNext(neededPermissions.IsNullOrEmpty());
        }

        public void OpenDialogToChooseAttachmentOption()
        {
            Activity?.RunOnUiThread(() => { ShowAttachmentBottomSheet(); });
        }

        public void AskPermissionsRequired()
        {
            var neededPermissions = PermissionHelper.CheckSelfExternalFilePermissions(Context, Android.Manifest.Permission.Camera);
            // Only missing permissions are requested, and the answer arrives in
            // OnMultiplePermissionCallback. When none are missing, nothing is launched and no tap
            // is replayed.
            if (!neededPermissions.IsNullOrEmpty())
            {
                _multiplePermissionActivityResultLauncher.Launch(neededPermissions.ToArray());
            }
        }

        public void ShowAttachmentDetails(AttachmentDetailsParams attachmentDetailsParams, bool isDelete)
        {
            var attachmentDetailsFragment =
                _viewFactory.GetView<IAttachmentDetailsView>(attachmentDetailsParams) as AttachmentDetailsFragment;
            // isDelete decides whether the details screen shows its delete option; it is set
            // before the fragment is pushed.
            attachmentDetailsFragment!.SetDeleteVisibility(isDelete);

            NavigationHelper.Push(attachmentDetailsFragment, "attachment_details", LocalizedStrings.AttachmentDetails);
        }
    }
}
