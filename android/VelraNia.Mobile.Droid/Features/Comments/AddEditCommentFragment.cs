/*
 * Runs the Android screen for writing or editing a comment. User actions are pushed into Rx
 * subjects and exposed as observables: taps, text changes, permission results, picked files and
 * picked mentions. Calls coming in through IAddEditCommentView update the widgets, mostly through
 * RunOnUiThread. Activity result launchers for permissions, file picking and the camera are
 * registered in OnCreateView and used later by the attachment methods. _attachmentPermissionType
 * links a button tap to a later permission grant, and _prevString with _previousStringPartTypeList
 * stop text from bouncing between the edit box and SetCommentMessageParts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Droid.Comments;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Extensions;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Helpers;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Storage;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.Extensions;
using Google.Android.Material.TextField;
using Java.IO;
using Java.Lang;

namespace VelraNia.Mobile.Droid.Features.Comments
{
    public class AddEditCommentFragment : DrivenFragment, IAddEditCommentView, ITextWatcher
    {
        /// <summary>
        /// Remembers which attachment button was last tapped, so OnMultiplePermissionCallback can
        /// raise the matching tap event again once permissions are granted.
        /// </summary>
        private enum AttachmentPermissionType
        {
            Camera,
            Gallery,
            File
        }

        public IObservable<object> OnCancelTapped => _onCancelTapped;
        public IObservable<object> OnCameraTapped => _onCameraTapped;
        public IObservable<object> OnGalleryTapped => _onGalleryTapped;
        public IObservable<object> OnAddFilesTapped => _onAddFilesTapped;
        public IObservable<object> OnMentionButtonTapped => _onMentionButtonTapped;
        public IObservable<object> OnAttachmentsTapped => _onAttachmentsTapped;
        public IObservable<IEnumerable<FileSelectionResult>> OnUserSelectedAttachmentReceived => _onUserSelectedAttachmentReceived;
        public IObservable<object> OnOkButtonTapped => _onOkButtonTapped;
        public IObservable<int> OnMentionUserFromUserListSelected => _onMentionUserFromUserListSelected;
        public IObservable<string> OnCommentTextChanged => _onCommentTextChanged;
        public IObservable<bool> AttachmentPermissionStatusResult => _attachmentPermissionStatusResult;
        public IObservable<object> EmployeePickerCanceled => _employeePickerCancelSub;

        [Inject]
        private IViewFactory _viewFactory { get; set; }

        [Inject]
        private IReportingService _reportingService { get; set; }

        [Inject]
        private IDialogsFactory _dialogsFactory { get; set; }

        [Inject]
        private Func<User> _funcUser { get; set; }

        [Inject]
        private IStorageUtils _storageUtils { get; set; }

        /// <summary>
        /// Used only to show the counter text, such as "15/2000" after
        /// SetCommentsLengthAndLimit(15); nothing in this class cuts input at this length.
        /// </summary>
        private const int MAX_LENGTH = 2000;
        
        /// <summary>
        /// Built in OnViewCreated with callbacks into the mention subjects. SetCommentEntity writes
        /// into it, so that call must come after OnViewCreated or it dereferences null.
        /// </summary>
        private MentionListParam _paramz;
        private MentionListViewFragment _employeesListFragment;

        private TextInputEditText _editText;
        private Button _okayButton;
        private TextView _attText;
        private TextView _sizeCounter;

        /// <summary>
        /// Camera output target, stored by TakePicture and read back in OnTakePictureCallback;
        /// _cameraOutputUri is also replaced there by the helper's result.
        /// </summary>
        private Java.IO.File _file;
        private Android.Net.Uri _cameraOutputUri;
        private AddEditCommentFragment.AttachmentPermissionType _attachmentPermissionType;

        /// <summary>
        /// Last text sent through _onCommentTextChanged. OnTextChanged compares against it to drop
        /// repeats, and SetCommentMessageParts compares against it to skip redundant rewrites.
        /// </summary>
        private string _prevString;
        /// <summary>
        /// Part types last applied by SetCommentMessageParts, compared so that a change in mention
        /// structure rewrites the text even when the plain text is unchanged.
        /// </summary>
        private List<CommentMessagePartType> _previousStringPartTypeList;

        /// <summary>
        /// Back-press subscription, created in OnResume and disposed in OnPause and OnDestroy, so
        /// back presses only raise OnCancelTapped while the fragment is resumed.
        /// </summary>
        private IDisposable _backTappedObs;

        /// <summary>
        /// Plain subjects with no replay: anything emitted before a subscriber attaches is lost.
        /// </summary>
        private readonly Subject<object> _onCancelTapped = new Subject<object>();
        private readonly Subject<object> _onCameraTapped = new Subject<object>();
        private readonly Subject<object> _onGalleryTapped = new Subject<object>();
        private readonly Subject<object> _onAddFilesTapped = new Subject<object>();
        private readonly Subject<object> _onMentionButtonTapped = new Subject<object>();
        private readonly Subject<object> _onAttachmentsTapped = new Subject<object>();
        private readonly Subject<IEnumerable<FileSelectionResult>> _onUserSelectedAttachmentReceived = new Subject<IEnumerable<FileSelectionResult>>();
        private readonly Subject<object> _onOkButtonTapped = new Subject<object>();
        private readonly Subject<int> _onMentionUserFromUserListSelected = new Subject<int>();
        private readonly Subject<string> _onCommentTextChanged = new Subject<string>();
        private readonly Subject<bool> _attachmentPermissionStatusResult = new Subject<bool>();
        private readonly Subject<object> _employeePickerCancelSub = new Subject<object>();

        /// <summary>
        /// Must be registered before any Launch call; OnCreateView registers them again each time
        /// the view is created.
        /// </summary>
        private ActivityResultLauncher _multiplePermissionActivityResultLauncher;
        private ActivityResultLauncher _uploadFileActivityResultLauncher;
        private ActivityResultLauncher _takePictureActivityResultLauncher;

        /// <summary>
        /// Opens the system content picker for any MIME type, limited to openable items and
        /// allowing several at once. The result arrives in OnUploadFileCallback.
        /// </summary>
        public void AddFiles()
        {
            Intent intent = new Intent(Intent.ActionGetContent);
            intent.SetType("*/*");
            intent.AddCategory(Intent.CategoryOpenable);
            intent.PutExtra(Intent.ExtraAllowMultiple, true);
            _uploadFileActivityResultLauncher.Launch(intent);
            HideKeyboard();
        }

        /// <summary>
        /// Asks for camera and external file permissions only if some are missing, and the answer
        /// then comes through OnMultiplePermissionCallback. If none are missing, true is emitted at
        /// once, because the else branch only runs when the list is null or empty.
        /// </summary>
        public void AskPermissionsRequired()
        {
            HideKeyboard();
            var needToEnableList = PermissionHelper.CheckSelfExternalFilePermissions(Context, Manifest.Permission.Camera);
            if(!needToEnableList.IsNullOrEmpty())
                _multiplePermissionActivityResultLauncher.Launch(needToEnableList.ToArray());
            else
                _attachmentPermissionStatusResult.OnNext(needToEnableList.IsNullOrEmpty());
        }

        /// <summary>
        /// Reports the current permission state without prompting, emitting true only when nothing
        /// is missing.
        /// </summary>
        public void CheckPermissions()
        {
            var needToEnableList = PermissionHelper.CheckSelfExternalFilePermissions(Context, Manifest.Permission.Camera);
            _attachmentPermissionStatusResult.OnNext(needToEnableList.IsNullOrEmpty());
        }

        public void HideAttachmentText()
        {
            Activity.RunOnUiThread(() => _attText.Visibility = ViewStates.Gone); 
        }

        /// <summary>
        /// The early return skips setting a state the button is already in; ShowCommentOkButtonBar
        /// does the same for Visible.
        /// </summary>
        public void HideCommentsOkButtonBar()
        {
            Activity.RunOnUiThread(() =>
            {
                if (_okayButton.Visibility == ViewStates.Invisible) return;
                _okayButton.Visibility = ViewStates.Invisible;
            });
        }

        public void HideMentionsList()
        {
            Activity.RunOnUiThread(() =>
            {
                _employeesListFragment?.Dismiss();
            });
        }

        /// <summary>
        /// Properties are injected before base.OnCreate so the [Inject] members are set before any
        /// later lifecycle code uses them.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            ServiceInjector.InjectProperties(this);
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// All three launchers are registered here, before the layout is inflated, so they exist
        /// before the view wiring in OnViewCreated can trigger them.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            _multiplePermissionActivityResultLauncher = ActivityResultHelper.RegisterMultiplePermissionCallback(this, OnMultiplePermissionCallback);
            _uploadFileActivityResultLauncher = ActivityResultHelper.RegisterCallback(this, OnUploadFileCallback);
            _takePictureActivityResultLauncher = ActivityResultHelper.RegisterCallback(this, OnTakePictureCallback);
            return inflater.Inflate(Resource.Layout.AddComment, container, false);
        }

        /// <summary>
        /// On a non-OK result, the output URI made before launching is deleted so no empty file is
        /// left. On success, the URI is refreshed from the helper and emitted as a one-element
        /// sequence. Exceptions are reported and swallowed, so subscribers get nothing on failure.
        /// </summary>
        private void OnTakePictureCallback(object sender, ActivityResult activityResult)
        {
            try
            {
                if (activityResult.ResultCode != (int) Result.Ok)
                {
                    Utils.DeleteUri(Context, _cameraOutputUri);
                    return;
                }
                _cameraOutputUri = Utils.ScanMediaFromFileIfOldVersion(Context, _file, _cameraOutputUri);
                _onUserSelectedAttachmentReceived.OnNext(new []{ Utils.GetFileFromUri(_cameraOutputUri, _storageUtils) });
            }
            catch (System.Exception e)
            {
                _reportingService.HandledException(e);
            }
        }

        /// <summary>
        /// Shared by the file picker and the gallery. Non-OK results, such as the user backing out,
        /// emit nothing.
        /// </summary>
        private void OnUploadFileCallback(object sender, ActivityResult activityResult)
        {
            if(activityResult.ResultCode == (int)Result.Ok)
            {
                var result = Utils.GetFilesFromIntent(activityResult.Data, _storageUtils);
                _onUserSelectedAttachmentReceived.OnNext(result);
            }
        }

        /// <summary>
        /// Acts only when every requested permission is granted. If camera is granted but storage
        /// is denied, or the results are empty, nothing is emitted, not even false.
        /// </summary>
        private void OnMultiplePermissionCallback(object sender, Dictionary<string, bool> results)
        {
            if(!results.IsNullOrEmpty())
            {
                if (results.All(a => a.Value))
                {
                    _attachmentPermissionStatusResult.OnNext(true);
                    // Raises the same tap event that led to the permission request, so subscribers
                    // can run the attachment flow again now that access is granted.
                    switch (_attachmentPermissionType)
                    {
                        case AttachmentPermissionType.Camera:
                            _onCameraTapped.OnNext(this);
                            break;
                        case AttachmentPermissionType.Gallery:
                            _onGalleryTapped.OnNext(this);
                            break;
                        case AttachmentPermissionType.File:
                            _onAddFilesTapped.OnNext(this);
                            break;
                    }
                    HideKeyboard();
                }
            }
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // The host must be an AppCompatActivity with a support action bar, or this cast or the
            // bar calls throw.
            var act = (AppCompatActivity)Activity;

            // Resizes the layout around the keyboard and asks for the keyboard to be shown on
            // entry.
            act.Window.SetSoftInputMode(SoftInput.AdjustResize | SoftInput.StateVisible);
            act.SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.v2_icon_nav_back_white);

            act.SupportActionBar.SetBackgroundDrawable(
                new ColorDrawable(Utils.GetResourceColor(Context, Resource.Color.grey)));

            _editText = view.FindViewById<TextInputEditText>(Resource.Id.comment_text);
            
            _okayButton = view.FindViewById<Button>(Resource.Id.ok);
            
            _attText = view.FindViewById<TextView>(Resource.Id.attachments_text);

            _sizeCounter = view.FindViewById<TextView>(Resource.Id.counter);
            

            TextView _cam = view.FindViewById<TextView>(Resource.Id.camera);
            TextView _gallery = view.FindViewById<TextView>(Resource.Id.gallery);
            TextView _files = view.FindViewById<TextView>(Resource.Id.files);

            _editText.AddTextChangedListener(this);
            _sizeCounter.Text = "0/" + MAX_LENGTH;

            TextView _mention = view.FindViewById<TextView>(Resource.Id.button_mention);
            _mention.SetOnClickListener(new OnClickListener(v =>
            {
                // Sends the text returned for the current selection range, which is empty when the
                // cursor is only placed and nothing is selected.
                var t = _editText.Text.GetSelection(_editText.SelectionStart, _editText.SelectionEnd);
                _onMentionButtonTapped.OnNext(t);
            }));

            _okayButton.SetOnClickListener(new OnClickListener(v =>
            {
                _onOkButtonTapped.OnNext(this);
            }));

            // The type is set before emitting, so if the subscriber then calls
            // AskPermissionsRequired, a later grant replays Camera.
            _cam.SetOnClickListener(new OnClickListener(v =>
            {
                _attachmentPermissionType = AttachmentPermissionType.Camera;
                _onCameraTapped.OnNext(this);
            }));
            _gallery.SetOnClickListener(new OnClickListener(v =>
            {
                _attachmentPermissionType = AttachmentPermissionType.Gallery;
                _onGalleryTapped.OnNext(this);
            }));
            _files.SetOnClickListener(new OnClickListener(v =>
            {
                _attachmentPermissionType = AttachmentPermissionType.File;
                _onAddFilesTapped.OnNext(this);
            }));

            _attText.SetOnClickListener(new OnClickListener(v =>
            {
                _onAttachmentsTapped.OnNext(this);
            }));

            // The mention picker reports back only through these two callbacks, which feed
            // _onMentionUserFromUserListSelected and EmployeePickerCanceled.
            _paramz = new MentionListParam
            {
                EmployeeSelected = v => _onMentionUserFromUserListSelected.OnNext(v),
                OnCancel = () => _employeePickerCancelSub.OnNext(this)
            };
            
            // Resets the sync state so the first real text change differs from _prevString and is
            // emitted.
            _prevString = string.Empty;
            _previousStringPartTypeList = new List<CommentMessagePartType>();

            // Sets the same soft input mode again on every layout pass of this view, not only once
            // at creation.
            view.ViewTreeObserver.AddOnGlobalLayoutListener(new ViewTreeObserverListener(
                            () =>
                            {
                                act?.Window?.SetSoftInputMode(SoftInput.AdjustResize | SoftInput.StateVisible);
                            }));
            base.OnViewCreated(view, savedInstanceState);

            // Because _prevString is already empty, the text-change callback this may trigger
            // emits nothing.
            _editText.Text = string.Empty;
            _okayButton.Text = LocalizedStrings.Ok;
            var _textinput = view.FindViewById<TextInputLayout>(Resource.Id.comment_text_layout);
            _textinput.Hint = LocalizedStrings.AddAComment;
        }

        private void OnBackNav(object obj)
        {
            _onCancelTapped.OnNext(this);
        }

        private void HideKeyboard()
        {
            _editText.DismissKeyboard(Activity);
        }

        /// <summary>
        /// Restores the primary action bar colour for the next screen and stops handling back
        /// presses while paused.
        /// </summary>
        public override void OnPause()
        {
            var act = (AppCompatActivity) Activity;
            act.SupportActionBar.SetBackgroundDrawable(
                new ColorDrawable(Utils.GetResourceColor(Context, Resource.Color.primary)));

            _backTappedObs?.Dispose();
            base.OnPause();
        }

        public override void OnDestroy()
        {
            _backTappedObs?.Dispose();
            _backTappedObs = null;
            base.OnDestroy();
        }

        /// <summary>
        /// Forces the keyboard up, makes the action bar grey again and subscribes to back presses.
        /// The host must be a MainActivity, or the subscription line throws.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            _editText.RequestFocus();
            var inputMethodManager = (InputMethodManager) Activity.Application.GetSystemService(Context.InputMethodService);
            inputMethodManager.ShowSoftInput(_editText, ShowFlags.Forced);

            var act = (AppCompatActivity) Activity;
            act.SupportActionBar.SetBackgroundDrawable(
                new ColorDrawable(Utils.GetResourceColor(Context, Resource.Color.grey)));

            // Disposing first stops a second live subscription if OnResume runs twice without
            // OnPause in between.
            _backTappedObs?.Dispose();
            _backTappedObs = (Activity as MainActivity).BackPressListener.Subscribe(OnBackNav);
        }

        public override void OnError(string message)
        {
            Activity.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Long).Show();
            });
        }

        /// <summary>
        /// Passes true to MainActivity's BackNavInterceptor to leave the screen, then hides the
        /// keyboard.
        /// </summary>
        public void PopView()
        {
            Activity.RunOnUiThread(() =>
            {
                (Activity as MainActivity).BackNavInterceptor.Invoke(true);
                HideKeyboard();
            });
        }

        public void SetAttachmentsText(string attachmentText)
        {
            Activity.RunOnUiThread(() =>
            {
                _attText.Text = attachmentText;
            });
        }

        public void SetCommentsLengthAndLimit(int length)
        {
            Activity.RunOnUiThread(() =>
            {
                _sizeCounter.Text = $"{length}/" + MAX_LENGTH;
            });
        }

        public void ShowAttachmentsText()
        {
            Activity.RunOnUiThread(() => _attText.Visibility = ViewStates.Visible);
        }

        public void ShowCommentOkButtonBar()
        {
            Activity.RunOnUiThread(() =>
            {
                if (_okayButton.Visibility == ViewStates.Visible) return;
                _okayButton.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// The dialog's result is passed straight through to the caller's action.
        /// </summary>
        public void ShowDiscardDialog(string header, string body, string cancel, string ok, Action<bool> action)
        {
            Activity.RunOnUiThread(() =>
            {
                Dialogs.Confirm(Context, header, body, ok, stay =>
                {
                    action.Invoke(stay);
                }, cancel).Show();
            });
        }

        /// <summary>
        /// Gets a camera intent from the helper, reads back the file and URI it stored under the
        /// "output_file" and "output" extras, and keeps them for OnTakePictureCallback. Any
        /// exception is reported, and the returned task is already complete either way.
        /// </summary>
        Task IAddEditCommentView.TakePicture()
        {
            try
            {
                var intent = Utils.GetIntentWithFileForOpenCamera(Context);
                _file = (Java.IO.File)IntentHelper.GetSerializableExtraCompat(intent, "output_file", Class.FromType(typeof(Java.IO.File)));
                _cameraOutputUri = (Android.Net.Uri)IntentHelper.GetParcelableExtraCompat(intent, "output", Class.FromType(typeof(Android.Net.Uri)));
                _takePictureActivityResultLauncher.Launch(intent);
                HideKeyboard();
            }
            catch (System.Exception e)
            {
                _reportingService.HandledException(e);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Picks from external images, allowing several at once, and shares the upload launcher, so
        /// results arrive in OnUploadFileCallback.
        /// </summary>
        Task IAddEditCommentView.OpenGallery()
        {
            Activity.RunOnUiThread(() =>
            {
                Intent intent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
                intent.PutExtra(Intent.ExtraAllowMultiple, true);
                _uploadFileActivityResultLauncher.Launch(intent);
                HideKeyboard();
            });

            return Task.CompletedTask;
        }

        public void ShowLoadingDialog(string loadingText)
        {
            Activity.RunOnUiThread(() =>
            {
                _dialogsFactory.GetDialogs().ShowLoading(loadingText);
            });
        }

        public void HideLoadingDialog()
        {
            Activity.RunOnUiThread(() =>
            {
                _dialogsFactory.GetDialogs().HideLoading();
            });
        }

        public void ShowAttachments(CommentEntityParams commentEntityParams)
        {
            // The "as" cast gives null if the factory returns another type, and Push then receives
            // null.
            var fragment = _viewFactory.GetView<ICommentAttachmentIndexView>(commentEntityParams) as CommentAttachmentIndexFragment;
            NavigationHelper.Push(fragment, "att_frag", LocalizedStrings.Attachments);
        }

        public void ShowMentionsList()
        {
            Activity.RunOnUiThread(() =>
            {
                // A new picker is created on each call and stored, so HideMentionsList dismisses
                // the most recent one.
                _employeesListFragment = _viewFactory.GetView<IMentionListView>(_paramz) as MentionListViewFragment;
                _employeesListFragment.Show(ChildFragmentManager, "mention_dialog");
            });
        }

        public void AfterTextChanged(IEditable s)
        {
        }

        public void BeforeTextChanged(ICharSequence s, int start, int count, int after)
        {
        }

        /// <summary>
        /// The only text watcher callback in use. The comparison with _prevString means typing "a"
        /// then "ab" emits both, while SetCommentMessageParts writing back "ab" emits nothing,
        /// which breaks the update loop.
        /// </summary>
        public void OnTextChanged(ICharSequence s, int start, int before, int count)
        {
            Activity.RunOnUiThread(() =>
            {
                var newString = s.ToString();
                if (!_prevString.Equals(newString))
                {
                    _prevString = newString;
                    _onCommentTextChanged.OnNext(_prevString);
                }
            });
        }

        /// <summary>
        /// Fills the association fields of the mention parameters so the picker can look up users
        /// for this entity.
        /// </summary>
        public void SetCommentEntity(CommentEntityParams commentEntityParams)
        {
            _paramz.AssociationType = commentEntityParams.AssociationType;
            _paramz.AssociationId = commentEntityParams.AssociationId;
            _paramz.AssociationGuid = commentEntityParams.AssociationGuid;
        }

        /// <summary>
        /// Rewrites the edit box only when the part types or the plain text differ from what is
        /// already shown. For example, typing "hi" sets _prevString to "hi", and parts that give
        /// plain "hi" with the same types are then skipped. _prevString itself is updated later by
        /// OnTextChanged when SetText fires.
        /// </summary>
        public void SetCommentMessageParts(IEnumerable<CommentMessagePart> commentMessageParts, int? cursorPosition)
        {
            var stringPartTypeList = commentMessageParts.Select(a => a.Type).ToList();

            var commentMessagePlainText = commentMessageParts.GetCommentPlainText();
            if(!_previousStringPartTypeList.SequenceEqual(stringPartTypeList) || !commentMessagePlainText.Equals(_prevString))
            {
                _previousStringPartTypeList = stringPartTypeList;
                var spannableText = CommentHelper.GetMessageFromMessageParts(Context, _funcUser().EmployeeId, commentMessageParts, new SpannableStringBuilder());
                Activity.RunOnUiThread(() =>
                {
                    // Post delays the rewrite until the edit text has processed its queued work,
                    // so SelectionEnd is read after any pending edit.
                    _editText.Post(() =>
                    {
                        var origPosition = _editText.SelectionEnd;
                        _editText.SetText(spannableText, TextView.BufferType.Spannable);
                        // Uses the requested cursor position, or keeps the previous SelectionEnd
                        // when none is given, then clamps it to the text. A request of 12 for a
                        // 10-character text becomes 10, and -3 becomes 0.
                        var pos = cursorPosition.HasValue ? cursorPosition.Value : origPosition;
                        pos = System.Math.Max(0, System.Math.Min(pos, _editText.Text.Length));
                        _editText.SetSelection(pos);
                    });
                });
            }
        }
    }
}
