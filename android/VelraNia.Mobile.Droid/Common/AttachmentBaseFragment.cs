/*
 * Base fragment that lets a screen add attachments from the camera, a file picker or the gallery.
 * Each entry point (TakePicture, AddFile, OpenGallery) checks runtime permissions and either
 * starts the matching activity or requests permission. OnRequestPermissionsResult resumes the same
 * step when all permissions are granted. OnActivityResult turns the returned files into
 * FileSelectionResults and passes them to AttachmentService.CreateAttachments, with one progress
 * dialog shown around the work. Service events reach the virtual OnAttachmentsCreated and
 * OnAttachmentDelete hooks, and errors go to OnAttachmentError, which maps error codes to alerts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using AndroidX.Core.Content;
using Android.Provider;
using Android.Runtime;
using Android.Widget;
using VelraNia.Mobile.Core.Attachments;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Services;
using Java.IO;
using AttachmentCreatedEventArgs = VelraNia.Mobile.Services.Attachments.AttachmentCreatedEventArgs;
using AttachmentDeletedEventArgs = VelraNia.Mobile.Services.Attachments.AttachmentDeletedEventArgs;
using AttachmentErrorEventArgs = VelraNia.Mobile.Services.Attachments.AttachmentErrorEventArgs;
using VelraNia.Mobile.Droid.Implementations.FileResolution;

namespace VelraNia.Mobile.Droid.Common
{
    public class AttachmentBaseFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Static, so the photo path set in StartCamera is the one AttachCameraResult reads later;
        /// it is shared by every instance of this fragment.
        /// </summary>
        static Java.IO.File _file;
        static Java.IO.File _dir;
        /// <summary>
        /// The single progress dialog being tracked; ShowAttachmentProgress replaces it and
        /// DismissAttachmentProgress clears it.
        /// </summary>
        ProgressDialog _attachmentProgress;

        /// <summary>
        /// Codes 0 to 2 are activity request codes read by OnActivityResult, and 4 to 6 are
        /// permission request codes read by OnRequestPermissionsResult; each group must stay
        /// distinct within its own switch.
        /// </summary>
        const int TakePictureRequestCode = 0;
        const int UploadFileRequestCode = 1;
        const int OpenGalleryRequestCode = 2;
        const int RequestFileRead = 4;
        const int RequestCameraPermission = 5;
        const int RequestFileUpload = 6;
        
        [Inject]
        public ReportingService Reporting { get; set; }

        [Inject]
        public AttachmentService AttachmentService { get; set; }

        [Inject]
        public VelraNia.Mobile.Storage.IStorageUtils StorageUtils { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Injection must run before the subscriptions below, because they dereference
            // AttachmentService.
            ServiceInjector.InjectProperties(this);

            // The lambdas call the virtual methods, so a subclass override receives the events.
            AttachmentService.OnAttachmentsCreated += (s, e) => OnAttachmentsCreated(s, e);
            AttachmentService.OnAttachmentDeleted += (s, e) => OnAttachmentDelete(s, e);
            AttachmentService.OnAttachmentError += (s, e) => OnAttachmentError(s, e);
        }

        /// <summary>
        /// Needs both camera and storage write access, because StartCamera writes the photo to a
        /// public folder; if either is missing, both are requested together under
        /// RequestCameraPermission.
        /// </summary>
        protected void TakePicture()
        {
            try
            {
                var camPermStatus = ContextCompat.CheckSelfPermission(Context, Manifest.Permission.Camera);
                var writePermStatus = ContextCompat.CheckSelfPermission(Context, Manifest.Permission.WriteExternalStorage);

                if (camPermStatus == Permission.Granted && writePermStatus == Permission.Granted)
                {
                    StartCamera();
                }
                else
                {
                    RequestPermissions(new[] { Manifest.Permission.Camera, Manifest.Permission.WriteExternalStorage }, RequestCameraPermission);
                }
            }
            catch (Exception ex)
            {
                // A failure here is reported and a generic error alert is shown instead of the
                // exception propagating.
                DismissAttachmentProgress();
                Reporting.HandledException(ex);
                Dialogs.GenericErrorAlert(Context).Show();
            }
        }

        void StartCamera()
        {
            // Creates the app's folder under the shared Pictures directory if it does not exist
            // yet.
            _dir = new Java.IO.File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures), "VelraNia");
            if (!_dir.Exists())
            {
                _dir.Mkdirs();
            }

            // The file name embeds the UTC time to the second, as 14 digits in yyyyMMddHHmmss
            // order.
            _file = new Java.IO.File(_dir, string.Format("CSIMG_{0}.jpg", DateTime.UtcNow.ToString("yyyyMMddHHmmss")));

            Intent intent = Utils.GetOpenCameraIntent(Context, _file);
            // The camera writes into _file; the result comes back to OnActivityResult under
            // TakePictureRequestCode.
            StartActivityForResult(intent, TakePictureRequestCode);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            switch (requestCode)
            {
                case RequestCameraPermission:
                    // Each case resumes the action that asked for permission only when every
                    // requested permission was granted; any denial dismisses the progress dialog
                    // instead.
                    if (grantResults.All(x => x == Permission.Granted))
                    {
                        StartCamera();
                    }
                    else
                    {
                        DismissAttachmentProgress();
                        // Android reports a rationale only while the user can still be asked
                        // again, so after a permanent denial no alert appears; both alerts can
                        // show when both permissions were denied.
                        if (ShouldShowRequestPermissionRationale(Manifest.Permission.Camera))
                        {
                            Dialogs.SimpleAlert(Context, "Camera Permission Needed", "VelraNia needs permission to access your camera in order to take a picture.", "Ok").Show();
                        }
                        if (ShouldShowRequestPermissionRationale(Manifest.Permission.WriteExternalStorage))
                        {
                            Dialogs.SimpleAlert(Context, "Storage Permission Needed", "VelraNia needs permission to save the picture to your device.", "Ok").Show();
                        }
                    }
                        
                    break;
                case RequestFileUpload:
                    if (grantResults.All(x => x == Permission.Granted))
                    {
                        StartFileUpload();
                    }
                    else
                    {
                        DismissAttachmentProgress();
                        if (ShouldShowRequestPermissionRationale(Manifest.Permission.WriteExternalStorage))
                        {
                            var writeAlert = Dialogs.SimpleAlert(Context, "Storage Permission Needed", "VelraNia needs permission to read your files to select one to upload as an attachment.", "Ok");
                            writeAlert.Show();
                        }
                    }
                    break;
                case RequestFileRead:
                    if (grantResults.All(x => x == Permission.Granted))
                    {
                        OpenGalleryIntent();
                    }
                    else
                    {
                        DismissAttachmentProgress();
                        if (ShouldShowRequestPermissionRationale(Manifest.Permission.ReadExternalStorage))
                        {
                            var writeAlert = Dialogs.SimpleAlert(Context, "Storage Permission Needed", "VelraNia needs permission to read your files to select one to upload as an attachment.", "Ok");
                            writeAlert.Show();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Only a Result.Ok result is handled; for any other result code this method does nothing
        /// beyond the base call.
        /// </summary>
        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode == (int)Result.Ok)
            {
                ShowAttachmentProgress();
                try
                {
                    // Stays empty in the camera case, which resolves its file inside
                    // AttachCameraResult.
                    IEnumerable<FileSelectionResult> fileResults = new List<FileSelectionResult>();
                    switch (requestCode)
                    {
                        case TakePictureRequestCode:
                            // AttachCameraResult is async void and catches its own exceptions, so
                            // its failures never reach the catch below.
                            AttachCameraResult();
                            break;
                        case OpenGalleryRequestCode:
                        case UploadFileRequestCode:
                            {
                                ShowAttachmentProgress();

                                // Gallery and picker results are both read from the returned
                                // intent, which can hold one or several files because multiple
                                // selection was requested.
                                fileResults = Utils.GetFilesFromIntent(data, StorageUtils);

                                await AttachmentService
                                    .CreateAttachments(fileResults);

                                DismissAttachmentProgress();
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including one from the upload, becomes an ExceptionCaught
                    // error, so the user sees the same toast as for failures the service reports.
                    OnAttachmentError(this, new AttachmentErrorEventArgs(AttachmentService.ErrorCodes.ExceptionCaught, ex));
                }
                finally
                {
                    // Runs on every path, so the dialog is dismissed even after an error.
                    DismissAttachmentProgress();
                }
            }
        }

        private async void AttachCameraResult()
        {
            try
            {
                ShowAttachmentProgress();

                // Asks the media scanner to index the new photo so that it appears in gallery
                // apps.
                var mediaScanIntent = new Intent("android.intent.action.MEDIA_SCANNER_SCAN_FILE");
                var fileUri = Android.Net.Uri.FromFile(_file);
                mediaScanIntent.SetData(fileUri);
                Activity.SendBroadcast(mediaScanIntent);

                var androidFileResolverFactory = new FileResolverFactory();
                // The resolver is disposed when the block ends, after the upload has been awaited.
                using (var resolver = androidFileResolverFactory.GetFileResolver(fileUri, StorageUtils))
                {
                    var fileResult = resolver.GetFile();
                    await AttachmentService.CreateAttachments(new[] { fileResult });

                    DismissAttachmentProgress();

                    return;
                }
            }
            catch (Exception ex)
            {
                // The error is reported and the dialog closed; the user sees no message on this
                // path.
                Reporting.HandledException(ex);

                DismissAttachmentProgress();
            }
        }

        /// <summary>
        /// Accepts any MIME type, limited to content that can be opened as a stream, with multiple
        /// selection; the chooser lets the user pick the app that supplies the file.
        /// </summary>
        void StartFileUpload()
        {
            var intent = new Intent(Intent.ActionGetContent);
            intent.SetType("*/*");
            intent.AddCategory(Intent.CategoryOpenable);
            intent.PutExtra(Intent.ExtraAllowMultiple, true);
            StartActivityForResult(Intent.CreateChooser(intent, "Select a File"), UploadFileRequestCode);
        }

        /// <summary>
        /// Gated on WriteExternalStorage; if it is missing, it is requested under
        /// RequestFileUpload, and OnRequestPermissionsResult starts the picker once it is granted.
        /// </summary>
        protected void AddFile()
        {
            try
            {
                var perms = ContextCompat.CheckSelfPermission(Context, Manifest.Permission.WriteExternalStorage);

                if (perms == Permission.Granted)
                {
                    StartFileUpload();
                }
                else
                {
                    RequestPermissions(new[] {Manifest.Permission.WriteExternalStorage}, RequestFileUpload);
                }
            }
            catch (Exception ex)
            {
                Reporting.HandledException(ex);

                Dialogs.GenericErrorAlert(Context).Show();
            }
        }

        /// <summary>
        /// Gated on ReadExternalStorage; if it is missing, it is requested under RequestFileRead,
        /// and the gallery opens once it is granted.
        /// </summary>
        protected void OpenGallery()
        {
            try
            {
                var perms = ContextCompat.CheckSelfPermission(Context, Manifest.Permission.ReadExternalStorage);

                if (perms == Permission.Granted)
                {
                    OpenGalleryIntent();
                }
                else
                {
                    RequestPermissions(new[] { Manifest.Permission.ReadExternalStorage }, RequestFileRead);
                }
            }
            catch (Exception ex)
            {
                Reporting.HandledException(ex);

                Dialogs.GenericErrorAlert(Context).Show();
            }
        }

        private void OpenGalleryIntent()
        {
            // Picks images from shared external storage, with multiple selection requested.
            var intent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
            intent.PutExtra(Intent.ExtraAllowMultiple, true);
            StartActivityForResult(intent, OpenGalleryRequestCode);
        }

        /// <summary>
        /// No-op hooks; subclasses override them to update their lists when the service reports a
        /// created or deleted attachment.
        /// </summary>
        protected virtual void OnAttachmentsCreated(object sender, AttachmentCreatedEventArgs args) { }

        protected virtual void OnAttachmentDelete(object sender, AttachmentDeletedEventArgs args) { }   

        /// <summary>
        /// Always dismisses the progress dialog first, and error codes not listed below show no
        /// message. An unsupported content type and a corrupted file share one alert.
        /// </summary>
        protected void OnAttachmentError(object sender, AttachmentErrorEventArgs args)
        {
            DismissAttachmentProgress();
            switch (args.ErrorCode)
            {
                case AttachmentService.ErrorCodes.ExceptionCaught:
                    // Give a little more visibility for exceptions with unknown statuses here
                    Reporting.HandledException(args.Exception);
                    Toast.MakeText(Context,
                        "Sorry, there was an error when creating attachment.", ToastLength.Long)
                        .Show();
                    break;

                case AttachmentService.ErrorCodes.SizeToLarge:
                    Dialogs.SimpleAlert(Context, "Size Too Large", "The selected attachment size is too large. The maximum size to upload from mobile is 25mb.", "Ok").Show();
                    break;
                case AttachmentService.ErrorCodes.NoNetworkAvailable:
                    Dialogs.SimpleAlert(Context, "No Network Available", "A network connection is required to upload an attachment.", "Ok").Show();
                    break;
                case AttachmentService.ErrorCodes.UnsupportedContentType:
                case AttachmentService.ErrorCodes.CorruptedFile:
                    Dialogs.SimpleAlert(Context, "Unsupported File Type", "Sorry, but this file type is not supported", "Ok").Show();
                    break;
            }
        }

        /// <summary>
        /// Dismisses and drops any dialog already tracked before creating a new one, so at most one
        /// is referenced at a time; failures are reported instead of thrown.
        /// </summary>
        protected void ShowAttachmentProgress()
        {
            try
            {
                if (_attachmentProgress != null)
                {
                    if (_attachmentProgress.IsShowing)
                    {
                        _attachmentProgress.Dismiss();
                    }

                    _attachmentProgress = null;
                }
   
                _attachmentProgress = Dialogs.IndeterminateProgress(Context, "Uploading attachment, please wait.");
                _attachmentProgress.Show();
            }
            catch (Exception ex)
            {
                Reporting.HandledException(ex);
            }
        }

        /// <summary>
        /// Does nothing when no dialog is tracked, so callers can call it repeatedly without
        /// checking; the reference is cleared after dismissal.
        /// </summary>
        protected void DismissAttachmentProgress()
        {
            try
            {
                if (_attachmentProgress != null)
                {
                    if (_attachmentProgress.IsShowing)
                    {
                        _attachmentProgress.Dismiss();
                    }

                    _attachmentProgress = null;
                }
            }
            catch (Exception ex)
            {
                Reporting.HandledException(ex);
            }
        }
    }
}
