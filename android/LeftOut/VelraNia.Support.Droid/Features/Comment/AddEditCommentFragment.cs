/*
 * Runs the add/edit comment screen as a passive view: button taps, text edits, picker results and
 * permission outcomes are pushed into Rx subjects, and whatever subscribes answers through the
 * IAddEditCommentView methods, which mostly marshal onto the UI thread. An attachment tap records
 * its kind, so a later permission grant can replay the same tap. Camera, gallery and file pickers
 * return through OnActivityResult as FileSelectionResult batches. Text changes are emitted as
 * plain strings, and formatted message parts come back through SetCommentMessageParts. The
 * back-press subscription exists only between OnResume and OnPause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using VelraNia.FeatureFlags;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Support.Droid.Comments;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;
using Google.Android.Material.Button;
using Google.Android.Material.TextField;
using Java.Interop;
using OnClickListener = VelraNia.Support.Droid.Common.OnClickListener;
using ViewTreeObserverListener = VelraNia.Support.Droid.Common.ViewTreeObserverListener;
using Uri = Android.Net.Uri;
using AppCompatActivity = AndroidX.AppCompat.App.AppCompatActivity;
using AlertDialog = Android.App.AlertDialog;

namespace VelraNia.Support.Droid.Features.Comment {
    public class AddEditCommentFragment : DrivenFragment, IAddEditCommentView, ITextWatcher {
        /// <summary>
        /// Remembers which attachment button was tapped last, so OnRequestPermissionsResult can
        /// re-emit that same tap once access is granted.
        /// </summary>
        enum AttachmentPermissionType {
            Camera,
            Gallery,
            File
        }

        /// <summary>
        /// The permission code identifies the permission callback; the other three codes route
        /// picker results in OnActivityResult.
        /// </summary>
        const int RequestPermissionRequestCode = 1101;
        const int TakePictureRequestCode = 1102;
        const int UploadFileRequestCode = 1103;
        const int OpenGalleryRequestCode = 1104;
        /// <summary>
        /// In this class the limit only feeds the counter text ("n/2000"); nothing here truncates
        /// the input.
        /// </summary>
        const int MAX_LENGTH = 2000;

        [Inject]
        public IActivityNavigation Navigation { get; set; }

        [Inject]
        IViewFactory ViewFactory { get; set; }

        [Inject]
        IAndroidNavigationFactory NavigationFactory { get; set; }

        [Inject]
        public VelraNia.Mobile.ReportingService Reporting { get; set; }

        [Inject]
        IDialogsFactory DialogsFactory { get; set; }

        /// <summary>
        /// Called on every SetCommentMessageParts run, so formatting always uses the EmployeeId of
        /// the user current at that moment.
        /// </summary>
        [Inject]
        Func<User> _user { get; set; }

        /// <summary>
        /// Built in OnViewCreated, so SetCommentEntity must not run before the view exists, or it
        /// dereferences null.
        /// </summary>
        MentionListParam _paramz;
        /// <summary>
        /// Null until ShowMentionsList first runs; each show replaces it, and HideMentionsList
        /// dismisses only the latest one.
        /// </summary>
        MentionListViewFragment _employeesListFragment;

        TextInputEditText _editText;
        Button _okayButton;
        ImageView _cameraBtn;
        ImageView _galleryBtn;
        ImageView _attachmentBtn;
        ProgressBar _progressBar;
        TextView _attText;
        TextView _sizeCounter;

        /// <summary>
        /// TakePicture sets both camera fields before launching the camera, and AttachCameraResult
        /// reads them when the result arrives.
        /// </summary>
        Java.IO.File _file;
        Android.Net.Uri _cameraOutputUri;
        AttachmentPermissionType _attachmentPermissionType;

        /// <summary>
        /// Last text emitted and last part-type sequence applied; OnTextChanged and
        /// SetCommentMessageParts compare against them to suppress repeats.
        /// </summary>
        string _prevString;
        List<CommentMessagePartType> _previousStringPartTypeList;

        private readonly Subject<object> _onCancelTapped = new Subject<object>();
        public IObservable<object> OnCancelTapped { get { return _onCancelTapped; } }

        private readonly Subject<object> _onCameraTapped = new Subject<object>();
        public IObservable<object> OnCameraTapped { get { return _onCameraTapped; } }

        private readonly Subject<object> _onGalleryTapped = new Subject<object>();
        public IObservable<object> OnGalleryTapped { get { return _onGalleryTapped; } }

        private readonly Subject<object> _onAddFilesTapped = new Subject<object>();
        public IObservable<object> OnAddFilesTapped { get { return _onAddFilesTapped; } }

        private readonly Subject<object> _onMentionButtonTapped = new Subject<object>();
        public IObservable<object> OnMentionButtonTapped { get { return _onMentionButtonTapped; } }

        private readonly Subject<object> _onAttachmentsTapped = new Subject<object>();
        public IObservable<object> OnAttachmentsTapped { get { return _onAttachmentsTapped; } }

        private readonly Subject<IEnumerable<FileSelectionResult>> _onUserSelectedAttachmentReceived = new Subject<IEnumerable<FileSelectionResult>>();
        public IObservable<IEnumerable<FileSelectionResult>> OnUserSelectedAttachmentReceived { get { return _onUserSelectedAttachmentReceived; } }

        private readonly Subject<object> _onOkButtonTapped = new Subject<object>();
        public IObservable<object> OnOkButtonTapped { get { return _onOkButtonTapped; } }

        private readonly Subject<int> _onMentionUserFromUserListSelected = new Subject<int>();
        public IObservable<int> OnMentionUserFromUserListSelected { get { return _onMentionUserFromUserListSelected; } }

        private readonly Subject<string> _onCommentTextChanged = new Subject<string>();
        public IObservable<string> OnCommentTextChanged { get { return _onCommentTextChanged; } }

        private readonly Subject<bool> _attachmentPermissionStatusResult = new Subject<bool>();
        public IObservable<bool> AttachmentPermissionStatusResult { get { return _attachmentPermissionStatusResult; } }

        readonly Subject<object> _employeePickerCancelSub = new Subject<object>();
        public IObservable<object> EmployeePickerCanceled { get { return _employeePickerCancelSub; } }

        /// <summary>
        /// Live only between OnResume and OnPause, so back presses are forwarded only while the
        /// fragment is resumed.
        /// </summary>
        IDisposable _backTappedObs;

        /// <summary>
        /// Accepts any MIME type and several files; the chosen files arrive in OnActivityResult
        /// under UploadFileRequestCode.
        /// </summary>
        public void AddFiles() {
            Intent intent = new Intent(Intent.ActionGetContent);
            intent.SetType("*/*");
            intent.AddCategory(Intent.CategoryOpenable);
            intent.PutExtra(Intent.ExtraAllowMultiple, true);
            StartActivityForResult(Intent.CreateChooser(intent, "Select a File"), UploadFileRequestCode);
            HideKeyboard();
        }

        /// <summary>
        /// Asks for all three permissions on every version; OnRequestPermissionsResult later
        /// ignores denials of ones this version does not require.
        /// </summary>
        public void AskPermissionsRequired() {
            HideKeyboard();
            RequestPermissions(new[] { Manifest.Permission.Camera, Manifest.Permission.WriteExternalStorage, Manifest.Permission.ReadExternalStorage }, RequestPermissionRequestCode);
        }

        /// <summary>
        /// Emits exactly one bool. A storage permission that this version does not require counts
        /// as granted, while the camera is always checked.
        /// </summary>
        public void CheckPermissions() {
            var writeStoragePermission = IsPermissionRequired(Manifest.Permission.WriteExternalStorage) ? ContextCompat.CheckSelfPermission(Context, Manifest.Permission.WriteExternalStorage) : Permission.Granted;
            var readStoragePermission = IsPermissionRequired(Manifest.Permission.ReadExternalStorage) ? ContextCompat.CheckSelfPermission(Context, Manifest.Permission.ReadExternalStorage) : Permission.Granted;
            var cameraPermission = ContextCompat.CheckSelfPermission(Context, Manifest.Permission.Camera);
            if (writeStoragePermission == Permission.Granted && readStoragePermission == Permission.Granted && cameraPermission == Permission.Granted) {
                _attachmentPermissionStatusResult.OnNext(true);
            } else {
                _attachmentPermissionStatusResult.OnNext(false);
            }
        }

        /// <summary>
        /// Write storage is required only below API 30 and read storage only below API 33; any
        /// other permission, camera included, is always required. On API 33 both storage checks
        /// return false.
        /// </summary>
        private static bool IsPermissionRequired(string permission) {
            if (permission == Manifest.Permission.WriteExternalStorage) return Build.VERSION.SdkInt < BuildVersionCodes.R;
            if (permission == Manifest.Permission.ReadExternalStorage) return Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu;
            return true;
        }

        public void HideAttachmentText() {
            Activity.RunOnUiThread(() => _attText.Visibility = ViewStates.Gone);
        }

        public void HideCommentsOkButtonBar() {
            Activity.RunOnUiThread(() => {
                // Invisible rather than Gone, so the button keeps its space in the layout.
                if (_okayButton.Visibility != ViewStates.Invisible) {
                    _okayButton.Visibility = ViewStates.Invisible;
                }
            });
        }

        public void HideMentionsList() {
            Activity.RunOnUiThread(() => {
                _employeesListFragment?.Dismiss();
            });
        }

        public override void OnCreate(Bundle savedInstanceState) {
            this.InjectProperties();
            base.OnCreate(savedInstanceState);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            return inflater.Inflate(Resource.Layout.fragment_add_edit_comments, container, false);
        }
        public override void OnViewCreated(View view, Bundle savedInstanceState) {
            // Assumes the host is an AppCompatActivity with a support action bar. The dark bar set
            // here is swapped back to blue in OnPause.
            var act = Activity as AppCompatActivity;
            act.Window.SetSoftInputMode(SoftInput.AdjustResize | SoftInput.StateVisible);
            act.SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_close_white_24dp);
            act.SupportActionBar.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(VelraNia.Mobile.Droid.Common.Utils.GetResourceColor(Context, Resource.Color.primary_dark)));

            _editText = view.FindViewById<TextInputEditText>(Resource.Id.comments_add_edit_main_edit_text);
            _okayButton = view.FindViewById<Button>(Resource.Id.comment_add_edit_ok_button);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.comments_add_edit_progress);
            _attText = view.FindViewById<TextView>(Resource.Id.comment_add_edit_attachment_text);
            _sizeCounter = view.FindViewById<TextView>(Resource.Id.comment_add_edit_status_text);
            _cameraBtn = view.FindViewById<ImageView>(Resource.Id.comment_add_edit_camera);
            _galleryBtn = view.FindViewById<ImageView>(Resource.Id.comment_add_edit_gallery);
            _attachmentBtn = view.FindViewById<ImageView>(Resource.Id.comment_add_edit_attach);

            _editText.AddTextChangedListener(this);
            // Starts the counter at "0/2000" until SetCommentsLengthAndLimit is called.
            _sizeCounter.Text = "0/" + MAX_LENGTH.ToString();

            var mention = view.FindViewById<ImageView>(Resource.Id.comment_add_edit_mention);
            mention.SetOnClickListener(new OnClickListener((v) => {
                // Emits the selection that UnicodeHelper computes from the editor's raw start and
                // end, not the raw indices.
                var selection = UnicodeHelper.GetSelection(_editText.Text, _editText.SelectionStart, _editText.SelectionEnd);
                _onMentionButtonTapped.OnNext(selection);
            }));

            _okayButton.SetOnClickListener(new OnClickListener((v) => {
                _onOkButtonTapped.OnNext(this);
            }));

            // Each attachment button stores its kind before emitting, so a permission grant can
            // replay the right action.
            _cameraBtn.SetOnClickListener(new OnClickListener((v) => {
                _attachmentPermissionType = AttachmentPermissionType.Camera;
                _onCameraTapped.OnNext(this);
            }));
            _galleryBtn.SetOnClickListener(new OnClickListener((v) => {
                _attachmentPermissionType = AttachmentPermissionType.Gallery;
                _onGalleryTapped.OnNext(this);
            }));
            _attachmentBtn.SetOnClickListener(new OnClickListener((v) => {
                _attachmentPermissionType = AttachmentPermissionType.File;
                _onAddFilesTapped.OnNext(this);
            }));

            _attText.SetOnClickListener(new OnClickListener((v) => {
                _onAttachmentsTapped.OnNext(this);
            }));

            // Turns picker callbacks into subject emissions; the association fields are filled in
            // later by SetCommentEntity.
            _paramz = new MentionListParam {
                EmployeeSelected = (int id) => _onMentionUserFromUserListSelected.OnNext(id),
                OnCancel = () => _employeePickerCancelSub.OnNext(this)
            };

            _prevString = string.Empty;
            _previousStringPartTypeList = new List<CommentMessagePartType>();

            // Reapplies the soft-input mode on every layout pass, because layout can happen many
            // times while the screen is shown.
            view.ViewTreeObserver.AddOnGlobalLayoutListener(new ViewTreeObserverListener(() => {
                act?.Window?.SetSoftInputMode(SoftInput.AdjustResize | SoftInput.StateVisible);
            }));

            base.OnViewCreated(view, savedInstanceState);
        }

        /// <summary>
        /// Camera results are read from the URI prepared earlier. File and gallery results are read
        /// from the returned intent only on Ok, so a cancelled pick emits nothing.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data) {
            base.OnActivityResult(requestCode, resultCode, data);
            switch (requestCode) {
                case TakePictureRequestCode: {
                        AttachCameraResult(resultCode);
                        break;
                    }
                case UploadFileRequestCode:
                case OpenGalleryRequestCode: {
                        if (resultCode == (int)Result.Ok) {
                            var results = VelraNia.Mobile.Droid.Common.Utils.GetFilesFromIntent(data);
                            _onUserSelectedAttachmentReceived.OnNext(results);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// On Ok, the scan helper may return a different URI, which replaces the stored one before
        /// it becomes a FileSelectionResult. On any other result, the prepared URI is deleted.
        /// Exceptions are reported and swallowed, so nothing is emitted.
        /// </summary>
        void AttachCameraResult(int resultCode) {
            try {
                if (resultCode == (int)Result.Ok) {
                    _cameraOutputUri = VelraNia.Mobile.Droid.Common.Utils.ScanMediaFromFileIfOldVersion(Context, _file, _cameraOutputUri);
                    _onUserSelectedAttachmentReceived.OnNext(new[] { VelraNia.Mobile.Droid.Common.Utils.GetFileFromUri(_cameraOutputUri) });
                } else {
                    VelraNia.Mobile.Droid.Common.Utils.DeleteUri(Context, _cameraOutputUri);
                }
            } catch (Exception ex) {
                Reporting.HandledException(ex);
            }
        }

        void OnBackNav(object obj) {
            _onCancelTapped.OnNext(this);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) {
            // A result counts only when each entry is granted or not required on this version. For
            // example, on API 33 with both storage permissions denied and camera granted, it
            // passes. A denial emits nothing here.
            if (requestCode == RequestPermissionRequestCode && grantResults.Select((a, i) => a == Permission.Granted || !IsPermissionRequired(permissions[i])).All(g => g)) {
                _attachmentPermissionStatusResult.OnNext(true);
                // Replays the original tap, so the subscriber runs the attachment action again now
                // that access is granted.
                switch (_attachmentPermissionType) {
                    case AttachmentPermissionType.Camera: {
                            _onCameraTapped.OnNext(this);
                            break;
                        }
                    case AttachmentPermissionType.Gallery: {
                            _onGalleryTapped.OnNext(this);
                            break;
                        }
                    case AttachmentPermissionType.File: {
                            _onAddFilesTapped.OnNext(this);
                            break;
                        }
                }
                HideKeyboard();
            }
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        void HideKeyboard() {
            // Uses the editor's window token, so this needs _editText, which exists only after
            // OnViewCreated.
            var inputManager = (Android.Views.InputMethods.InputMethodManager)(Activity.Application as Context).GetSystemService(Context.InputMethodService);
            inputManager.HideSoftInputFromWindow(_editText.WindowToken, 0);
        }

        /// <summary>
        /// Restores the blue action bar and drops the back-press subscription, which OnResume
        /// recreates. The pair keeps at most one subscription alive.
        /// </summary>
        public override void OnPause() {
            (Activity as AppCompatActivity).SupportActionBar.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(VelraNia.Mobile.Droid.Common.Utils.GetResourceColor(Context, Resource.Color.velrania_blue)));
            _backTappedObs?.Dispose();
            base.OnPause();
        }

        public override void OnResume() {
            base.OnResume();
            _editText.RequestFocus();
            var inputManager = (Android.Views.InputMethods.InputMethodManager)(Activity.Application as Context).GetSystemService(Context.InputMethodService);
            // A forced show opens the keyboard even though focus was just requested
            // programmatically.
            inputManager.ShowSoftInput(_editText, Android.Views.InputMethods.ShowFlags.Forced);
            (Activity as AppCompatActivity).SupportActionBar.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(VelraNia.Mobile.Droid.Common.Utils.GetResourceColor(Context, Resource.Color.primary_dark)));
            _backTappedObs = Navigation.BackPressListener.Subscribe(OnBackNav);
        }

        public override void OnError(string message) {
            Activity.RunOnUiThread(() => Android.Widget.Toast.MakeText(Context, message, ToastLength.Long).Show());
        }

        /// <summary>
        /// The helper intent carries the target file under "output_file" and its URI under
        /// ExtraOutput. Both are stored for AttachCameraResult. The returned task is always already
        /// completed, and failures are only reported.
        /// </summary>
        Task IAddEditCommentView.TakePicture() {
            try {
                var takePictureIntent = VelraNia.Mobile.Droid.Common.Utils.GetIntentWithFileForOpenCamera(Context);
                _file = takePictureIntent.GetSerializableExtra("output_file") as Java.IO.File;
                _cameraOutputUri = takePictureIntent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
                StartActivityForResult(takePictureIntent, TakePictureRequestCode);
                HideKeyboard();
            } catch (Exception ex) {
                Reporting.HandledException(ex);
            }
            return Task.CompletedTask;
        }

        Task IAddEditCommentView.OpenGallery() {
            Activity.RunOnUiThread(() => {
                // Picks images only, from external media storage, and allows several; results
                // arrive under OpenGalleryRequestCode.
                Intent intent = new Intent(Intent.ActionPick, Android.Provider.MediaStore.Images.Media.ExternalContentUri);
                intent.PutExtra(Intent.ExtraAllowMultiple, true);
                StartActivityForResult(intent, OpenGalleryRequestCode);
                HideKeyboard();
            });
            return Task.CompletedTask;
        }

        public void PopView() {
            Activity.RunOnUiThread(() => {
                // Hands closing the screen to the navigation interceptor with true, then hides the
                // keyboard.
                Navigation.BackNavInterceptor(true);
                HideKeyboard();
            });
        }

        public void SetAttachmentsText(string attachmentText) {
            Activity.RunOnUiThread(() => _attText.Text = attachmentText);
        }

        public void SetCommentsLengthAndLimit(int length) {
            // A length of 150 shows "150/2000".
            Activity.RunOnUiThread(() => _sizeCounter.Text = string.Format("{0}/", length) + MAX_LENGTH.ToString());

        }

        public void ShowAttachmentsText() {
            Activity.RunOnUiThread(() => _attText.Visibility = ViewStates.Visible);
        }

        public void ShowCommentOkButtonBar() {
            Activity.RunOnUiThread(() => {
                if (_okayButton.Visibility != ViewStates.Visible) {
                    _okayButton.Visibility = ViewStates.Visible;
                }
            });
        }

        public void ShowDiscardDialog(string header, string body, string cancel, string ok, Action<bool> action) {
            // Confirm receives ok before the callback and cancel after it; the caller's action
            // gets the bool that Confirm reports.
            Activity.RunOnUiThread(() => VelraNia.Mobile.Droid.Common.Dialogs.Confirm(Context, header, body, ok, (bool stay) => {
                action(stay);
            }, cancel).Show());
        }

        public void ShowLoadingDialog(string msg) {
            Activity.RunOnUiThread(() => DialogsFactory.GetDialogs().ShowLoading(msg));
        }

        public void HideLoadingDialog() {
            Activity.RunOnUiThread(() => DialogsFactory.GetDialogs().HideLoading());
        }

        public void ShowAttachments(CommentEntityParams commentEntityParams) {
            Activity.RunOnUiThread(() => {
                // The view factory builds the attachments list from the same comment entity and
                // pushes it under the tag "att_frag".
                var frag = ViewFactory.GetView<ICommentAttachmentIndexView>(commentEntityParams) as CommentAttachmentIndexFragment;
                Navigation.Push(frag, "att_frag", "Attachments");
            });
        }

        public void ShowMentionsList() {
            Activity.RunOnUiThread(() => {
                // Creates a new picker on every call with the shared _paramz, so its selection and
                // cancel callbacks reach this fragment's subjects.
                _employeesListFragment = ViewFactory.GetView<IMentionListView>(_paramz) as MentionListViewFragment;
                _employeesListFragment.Show(ChildFragmentManager, "mention_dialog");
            });
        }

        public void AfterTextChanged(IEditable s) { }

        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after) { }

        /// <summary>
        /// Emits only when the text differs from the last emitted string. If SetCommentMessageParts
        /// writes back text equal to that string, the resulting callback stays silent.
        /// </summary>
        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count) {
            Activity.RunOnUiThread(() => {
                var iterator = s.ToString();
                if (_prevString.Equals(iterator) == false) {
                    _prevString = iterator;
                    _onCommentTextChanged.OnNext(_prevString);
                }
            });
        }

        public void SetCommentEntity(CommentEntityParams commentEntityParams) {
            _paramz.AssociationType = commentEntityParams.AssociationType;
            _paramz.AssociationId = commentEntityParams.AssociationId;
        }

        /// <summary>
        /// Rebuilds the editor only when the part-type sequence or the plain text differs from the
        /// last seen. Otherwise, identical parts would reset the text and the cursor on every echo.
        /// </summary>
        public void SetCommentMessageParts(IEnumerable<CommentMessagePart> commentMessageParts, int? cursorPosition) {
            var types = commentMessageParts.Select(a => a.Type).ToList();
            var plainString = CommentHelper.GetCommentPlainText(commentMessageParts);
            if (!(_previousStringPartTypeList.SequenceEqual(types) && plainString.Equals(_prevString))) {
                _previousStringPartTypeList = types;
                // Formats the parts into spannable text at font size 40, passing the current
                // user's EmployeeId, before switching to the UI thread.
                var spannableText = CommentHelper.GetMessageFromMessageParts(Context, _user().EmployeeId, commentMessageParts, new SpannableStringBuilder(), -1, null, FontSize: 40);
                Activity.RunOnUiThread(() => {
                    // Post defers the update until the editor's queue runs, so the selection is
                    // read after any pending edit.
                    _editText.Post(() => {
                        var cursorSelectionEnd = _editText.SelectionEnd;
                        _editText.SetText(spannableText, TextView.BufferType.Spannable);
                        if (cursorPosition.HasValue) {
                            cursorSelectionEnd = cursorPosition.Value;
                        }
                        // Keeps the current cursor unless a position is given, then clamps it to
                        // the text. A position of 50 in 30 characters becomes 30, and -3 becomes
                        // 0.
                        cursorSelectionEnd = Math.Max(0, Math.Min(cursorSelectionEnd, _editText.Text.Length));
                        _editText.SetSelection(cursorSelectionEnd);
                    });
                });
            }
        }
    }
}
