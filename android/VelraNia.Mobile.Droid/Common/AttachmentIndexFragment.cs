/*
 * Shows an attachment list and lets the user add files by camera, gallery or file picker, acting
 * as the IAttachmentIndexView for a presenter. Each user action is published on an observable, and
 * the presenter sends commands back through the public methods such as LoadAttachments,
 * TakePicture and CheckPermissions. OnCreateView injects services, and OnViewCreated wires the
 * list, the add button and the bottom sheet before emitting ViewReady. Picker and camera results
 * come back through OnActivityResult, matched by request code, and leave as FileSelectionResult
 * sequences. Methods that touch widgets wrap their work in RunOnUiThread, so callers need not be
 * on the UI thread.
 */
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.FloatingActionButton;
using VelraNia.Mobile;
using VelraNia.Mobile.Droid.Common;
using Android.Widget;
using VelraNia.Mobile.Droid.Common.Attachments;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Views;
using VelraNia.Mobile.UI.Attachments;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Provider;
using Android.App;
using VelraNia.Mobile.FileResolution;
using System.Reactive.Subjects;
using VelraNia.Mobile.UI;
using System.Threading.Tasks;
using Java.IO;

namespace VelraNia.Mobile.Droid.Common
{
    public class AttachmentIndexFragment : AndroidX.Fragment.App.Fragment, IAttachmentIndexView
    {
        /// <summary>
        /// These codes tell OnRequestPermissionsResult and OnActivityResult which request a result
        /// belongs to, so they must stay distinct.
        /// </summary>
        private const int RequestPermissionRequestCode = 0;
        private const int TakePictureRequestCode = 1;
        private const int UploadFileRequestCode = 2;
        private const int OpenGalleryRequestCode = 3;
        /// <summary>
        /// The camera output file is stored by TakePicture and read by AttachCameraResult after the
        /// camera returns. Because it is static, all instances share it.
        /// </summary>
        private static File _file;
        private static File _dir;

        /// <summary>
        /// Each subject backs a read-only observable property below. The fragment pushes events
        /// with OnNext, and subscribers only see the IObservable side.
        /// </summary>
        private readonly Subject<object> _addAttachmentTapped = new Subject<object>();
        private readonly Subject<object> _backButtonTapped = new Subject<object>();
        private readonly Subject<object> _takePictureTapped = new Subject<object>();
        private readonly Subject<object> _openGalleryTapped = new Subject<object>();
        private readonly Subject<object> _addFilesTapped = new Subject<object>();
        private readonly Subject<bool> _permissionStatusResult = new Subject<bool>();
        private readonly Subject<AttachmentModel> _attachmentTapped = new Subject<AttachmentModel>();
        private readonly Subject<IEnumerable<FileSelectionResult>> _userSelectedAttachmentReceived = new Subject<IEnumerable<FileSelectionResult>>();
        private readonly Subject<IView> _viewReady = new Subject<IView>();
        private readonly Subject<bool> _viewIsVisible = new Subject<bool>();


        /// <summary>
        /// These properties are filled by InjectProperties in OnCreateView, so code that uses them
        /// runs after that call.
        /// </summary>
        [Inject]
        IViewFactory ViewFactory { get; set; }

        [Inject]
        public ReportingService Reporting { get; set; }

        [Inject]
        Mobile.Interfaces.IDialogsFactory DialogsFactory { get; set; }

        [Inject]
        Mobile.Storage.IStorageUtils StorageUtils { get; set; }

        /// <summary>
        /// Set by TakePicture from the camera intent's "output" extra. AttachCameraResult deletes
        /// it on cancel or replaces it with the value Utils returns.
        /// </summary>
        private Android.Net.Uri _cameraOutputUri;

        private RecyclerView _attachmentRecyclerView;
        private TextView _attachmentsEmptyText;
        private TextView _takePicture;
        private TextView _openGallery;
        private TextView _addFiles;
        private FloatingActionButton _addButton;
        private AttachmentIndexAdapter _attachmentIndexAdapter;
        private ProgressBar _progressBar;
        private BottomSheetDialog _addAttachmentBottomSheet;
        /// <summary>
        /// This is the subscription to the adapter's click subject, and it is disposed in
        /// OnDestroy.
        /// </summary>
        private IDisposable _adapterClickSubject;

        public IObservable<bool> PermissionStatusResult => _permissionStatusResult;
        public IObservable<object> AddAttachmentTapped => _addAttachmentTapped;
        public IObservable<AttachmentModel> AttachmentTapped => _attachmentTapped;
        public IObservable<object> BackButtonTapped => _backButtonTapped;
        public IObservable<object> TakePictureTapped => _takePictureTapped;
        public IObservable<object> OpenGalleryTapped => _openGalleryTapped;
        public IObservable<object> AddFilesTapped => _addFilesTapped;
        public IObservable<IEnumerable<FileSelectionResult>> UserSelectedAttachmentReceived => _userSelectedAttachmentReceived;
        public IObservable<IView> ViewReady => _viewReady;
        /// <summary>
        /// Emits true on OnResume and false on OnPause.
        /// </summary>
        IObservable<bool> IView.IsVisible => _viewIsVisible;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Injection happens before the view exists, so services such as Reporting are ready
            // when OnViewCreated builds the bottom sheet.
            this.InjectProperties();
            return inflater.Inflate(Resource.Layout.fragment_attachment_index, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            
            _attachmentRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.attachment_index_attachment_list);
            _attachmentsEmptyText = view.FindViewById<TextView>(Resource.Id.attachment_index_empty_text);
            _addButton = view.FindViewById<FloatingActionButton>(Resource.Id.attachment_index_add_button);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.attachment_index_progress);
            
            // The adapter starts with no dictionary and shows zero rows until LoadAttachments
            // fills it.
            _attachmentIndexAdapter = new AttachmentIndexAdapter();
            _attachmentRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            _attachmentRecyclerView.SetAdapter(_attachmentIndexAdapter);

            // The bottom sheet is built once per view. ShowAddAttachmentBottomSheet and
            // HideAddAttachmentBottomSheet reuse that same dialog.
            SetupAddAttachmentBottomSheet();
    
            _addButton.SetOnClickListener(new OnClickListener((v) =>
            {
                _addAttachmentTapped.OnNext(this);
            }));

            // Relays adapter row taps onto AttachmentTapped, so subscribers never reference the
            // adapter.
            _adapterClickSubject = _attachmentIndexAdapter.ClickAttachmentSubject.Subscribe(a => { _attachmentTapped.OnNext(a); });
            
            // Emitted last, so subscribers find every widget and listener already in place.
            _viewReady.OnNext(this);
        }

        public override void OnResume()
        {
            base.OnResume();
            _viewIsVisible.OnNext(true);
        }

        public void AddFiles()
        {
            HideAddAttachmentBottomSheet();

            // A GET_CONTENT chooser for any openable type with multiple selection allowed. Its
            // result arrives under UploadFileRequestCode.
            Intent intent = new Intent(Intent.ActionGetContent);
            intent.SetType("*/*");
            intent.AddCategory(Intent.CategoryOpenable);
            intent.PutExtra(Intent.ExtraAllowMultiple, true);
            StartActivityForResult(Intent.CreateChooser(intent, "Select a File"), UploadFileRequestCode);
        }

        public void CheckPermissions()
        {
            // The write-storage check applies only below Android 11 and the read-storage check
            // only below Android 13; on newer versions they count as granted. The camera
            // permission is always checked.
            var permissionWriteStorage = IsPermissionRequired(global::Android.Manifest.Permission.WriteExternalStorage) ? ContextCompat.CheckSelfPermission(Context, global::Android.Manifest.Permission.WriteExternalStorage) : Permission.Granted;
            var permissionReadStorage = IsPermissionRequired(global::Android.Manifest.Permission.ReadExternalStorage) ? ContextCompat.CheckSelfPermission(Context, global::Android.Manifest.Permission.ReadExternalStorage) : Permission.Granted;
            var permissionCamera = ContextCompat.CheckSelfPermission(Context, global::Android.Manifest.Permission.Camera);

            if (permissionWriteStorage == Permission.Granted
                && permissionReadStorage == Permission.Granted
                && permissionCamera == Permission.Granted)
            {
                // Every call emits exactly one value: true only when all three checks pass,
                // otherwise false.
                _permissionStatusResult.OnNext(true);
                return;
            }

            _permissionStatusResult.OnNext(false);
        }

        private static bool IsPermissionRequired(string permission)
        {
            // On API 31, for example, write storage is not required because 31 is not below R, but
            // read storage is required because 31 is below Tiramisu. Any other permission always
            // counts as required.
            if (permission == global::Android.Manifest.Permission.WriteExternalStorage) return Build.VERSION.SdkInt < BuildVersionCodes.R;
            if (permission == global::Android.Manifest.Permission.ReadExternalStorage) return Build.VERSION.SdkInt < BuildVersionCodes.Tiramisu;
            return true;
        }

        public void GoBack()
        {
            NavigationHelper.Pop();
        }

        public void LoadAttachments(IEnumerable<AttachmentModel> attachments)
        {
            Activity.RunOnUiThread(() =>
            {
                //Set the model views here.
                if (attachments.IsNullOrEmpty())
                {
                    _attachmentsEmptyText.Visibility = ViewStates.Visible;
                    _attachmentRecyclerView.Visibility = ViewStates.Gone;
                    return;
                }

                _attachmentsEmptyText.Visibility = ViewStates.Gone;
                _attachmentRecyclerView.Visibility = ViewStates.Visible;

                // AttachmentIndexAdapter is a proxy object and doesn't maintain the value in the "Attachments" dictionary after onstart life-cycle.
                // We are using this local variable to update the index everytime user minimises and open app while remaing on attachment page.
                int uniqueIndex = 0;
                // A counter that starts at 0 on each call gives keys in enumeration order, so
                // three attachments map to keys 0, 1 and 2. These match the position lookup in the
                // adapter.
                _attachmentIndexAdapter.Attachments = attachments.ToDictionary(_ => uniqueIndex++);

                // The whole dictionary was replaced, so the entire list is refreshed.
                _attachmentIndexAdapter.NotifyDataSetChanged();
            });
        }

        public void OnErrorWithHeader(string header, string body)
        {
            Activity.RunOnUiThread(() =>
            {
                Dialogs.SimpleAlert(Context, header, body, "Ok").Show();
            });
        }

        public override void OnPause()
        {
            base.OnPause();
            _viewIsVisible.OnNext(false);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            _adapterClickSubject?.Dispose();
        }

        public void OnError(string message)
        {
            Activity.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Long).Show();
            });
        }

        public void OpenAttachmentDetails(AttachmentModel attachment)
        {
            // Attachments opened from here are marked with the ClockAttachment source type before
            // the details view is built.
            var attachmentDetailsParams = new AttachmentDetailsParams(attachment, AttachmentSourceType.ClockAttachment);
            var fragment = ViewFactory.GetView<IAttachmentDetailsView>(attachmentDetailsParams) as AttachmentDetailsFragment;
            NavigationHelper.Push(fragment, "attachment_details", "Attachment Details");
        }

        public void OpenGallery()
        {
            HideAddAttachmentBottomSheet();
            // A PICK intent over external images with multiple selection allowed. It is handled
            // like the file picker in OnActivityResult.
            Intent intent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
            intent.PutExtra(Intent.ExtraAllowMultiple, true);
            StartActivityForResult(intent, OpenGalleryRequestCode);
        }

        public void ShowAddAttachmentsOptions()
        {
            ShowAddAttachmentBottomSheet();
        }

        public void ShowLoadingDialog(string message)
        {
            Activity.RunOnUiThread(() => { DialogsFactory.GetDialogs().ShowLoading(message); });
        }

        public void HideLoadingDialog()
        {
            Activity.RunOnUiThread(() => { DialogsFactory.GetDialogs().HideLoading(); });
        }
        
        public void ShowLoading() => Activity.RunOnUiThread(() => _progressBar.Visibility = ViewStates.Visible);

        public void HideLoading() => Activity.RunOnUiThread(() => _progressBar.Visibility = ViewStates.Gone);

        public void AskPermissionsRequired()
        {
            // All three permissions are requested whatever the SDK. Storage denials on newer
            // versions are then excused in OnRequestPermissionsResult.
            RequestPermissions(
                new string[]
                {
                    global::Android.Manifest.Permission.Camera,
                    global::Android.Manifest.Permission.WriteExternalStorage,
                    global::Android.Manifest.Permission.ReadExternalStorage,
                },
                RequestPermissionRequestCode);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            if (requestCode == RequestPermissionRequestCode)
            {
                // Each grant result is paired by index with its permission, and a denial fails the
                // check only if IsPermissionRequired says that permission applies on this SDK. For
                // example, on API 33 with camera granted and both storage permissions denied, the
                // check passes. On success, AddAttachmentTapped is emitted again so the add flow
                // restarts; an empty result array also counts as passing.
                if (grantResults.Select((a, i) => a == Permission.Granted || !IsPermissionRequired(permissions[i])).All(g => g))
                {
                    Activity.RunOnUiThread(() =>
                    {
                        _addAttachmentTapped.OnNext(this);
                    });
                }
            }
            //hand back the request result
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            switch (requestCode)
            {
                case TakePictureRequestCode:
                    {
                        AttachCameraResult(resultCode);
                        break;
                    }
                case UploadFileRequestCode:
                case OpenGalleryRequestCode:
                    {
                        // A cancelled picker emits nothing. On success, Utils.GetFilesFromIntent
                        // turns the returned data, which may hold several picks, into selection
                        // results.
                        if (resultCode == (int)Result.Ok)
                        {
                            var selectedFiles = Utils.GetFilesFromIntent(data, StorageUtils);
                            _userSelectedAttachmentReceived.OnNext(selectedFiles);
                        }

                        break;
                    }
            }
        }

        private void SetupAddAttachmentBottomSheet()
        {
            try
            {
                // The layout is inflated without a parent because it becomes the dialog's content
                // view.
                View view = LayoutInflater.Inflate(Resource.Layout.bottomsheet_attachment_index_add_options, null);
                _addAttachmentBottomSheet = new BottomSheetDialog(Context);
                _addAttachmentBottomSheet.SetContentView(view);
                _takePicture = view.FindViewById<TextView>(Resource.Id.attachment_index_take_picture);
                _openGallery = view.FindViewById<TextView>(Resource.Id.attachment_index_open_gallery);
                _addFiles = view.FindViewById<TextView>(Resource.Id.attachment_index_add_files);

                _takePicture.SetOnClickListener(new OnClickListener((v) => { _takePictureTapped.OnNext(this); }));
                _openGallery.SetOnClickListener(new OnClickListener((v) => { _openGalleryTapped.OnNext(this); }));
                _addFiles.SetOnClickListener(new OnClickListener((v) => { _addFilesTapped.OnNext(this); }));
            }
            catch (System.Exception ex)
            {
                // A failure is reported and swallowed, so the fragment still finishes creating its
                // view.
                Reporting.HandledException(ex);
            }
        }

        private void AttachCameraResult(int resultCode)
        {
            try
            {
                // The sheet is hidden whether or not the camera succeeded.
                HideAddAttachmentBottomSheet();

                if (resultCode != (int)Result.Ok)
                {
                    // On cancel or failure, the output URI prepared by TakePicture is removed and
                    // nothing is emitted.
                    Utils.DeleteUri(Context, _cameraOutputUri);
                    return;
                }

                // This relies on the file and URI captured in TakePicture before the camera
                // launched.
                _cameraOutputUri = Utils.ScanMediaFromFileIfOldVersion(Context, _file, _cameraOutputUri);
                // The single photo is wrapped in an array so it travels the same path as picker
                // results.
                _userSelectedAttachmentReceived.OnNext(new[] { Utils.GetFileFromUri(_cameraOutputUri, StorageUtils) });
            }
            catch (System.Exception ex)
            {
                Reporting.HandledException(ex);
            }
        }

        private void HideAddAttachmentBottomSheet()
        {
            Activity.RunOnUiThread(() => { _addAttachmentBottomSheet.Hide(); });
        }

        private void ShowAddAttachmentBottomSheet()
        {
            Activity.RunOnUiThread(() => { _addAttachmentBottomSheet.Show(); });
        }

        /// <summary>
        /// The returned task is already complete; the photo arrives later through OnActivityResult
        /// and AttachCameraResult.
        /// </summary>
        public Task TakePicture()
        {
            try
            {
                HideAddAttachmentBottomSheet();

                Intent intent = Utils.GetIntentWithFileForOpenCamera(Context);

                // Both extras are read back from the intent Utils built, so AttachCameraResult can
                // find the output after the camera returns.
                _file = (File)intent.GetSerializableExtra("output_file");
                _cameraOutputUri = (Android.Net.Uri)intent.GetParcelableExtra("output");

                StartActivityForResult(intent, TakePictureRequestCode);
            }
            catch (System.Exception ex)
            {
                // Errors are reported, and the returned task still completes successfully.
                Reporting.HandledException(ex);
            }
            
            return Task.CompletedTask;
        }
    }
}
