/*
 * Lets shared code pick a file through the Android chooser and open attachments in an external
 * viewer. SelectFileAsync launches a GET_CONTENT chooser and returns a task. That task completes
 * only when something raises FileSelected or FileSelectCanceled on the FileSelectorCallbacks
 * instance passed in. OpenFile builds a view intent from either a local path or a remote URL. When
 * no installed app claims a remote URL, it first downloads the file to external storage.
 */
using Android.Content;
using Android.Webkit;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.WebApi;
using Plugin.CurrentActivity;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using VelraNia.Mobile.Droid.ContentProviders;

namespace VelraNia.Mobile.Droid.Implementations
{
    public class FileSelector : IFileSelector
    {
        /// <summary>
        /// Request code sent with StartActivityForResult, identifying this chooser's result when it
        /// returns to the activity.
        /// </summary>
        public const int FILE_PICK_RC = 2000;
        private readonly FileSelectorCallbacks _callbacks;
        /// <summary>
        /// Holds the pending selection, and null means no selection is in progress. It is set
        /// atomically in SelectFileAsync and cleared by whichever handler fires first.
        /// </summary>
        private TaskCompletionSource<FileSelectionResult> _completionSource;
        private readonly IWebApi _webApi;

        public FileSelector(FileSelectorCallbacks callbacks, IWebApi webApi)
        {
            _callbacks = callbacks;
            _webApi = webApi;
        }

        public Task<FileSelectionResult> SelectFileAsync()
        {
            var completionSource = new TaskCompletionSource<FileSelectionResult>();

            // Atomically claims the pending slot only if it is empty, so a second call before the
            // first completes throws instead of overwriting the first caller's task.
            if (Interlocked.CompareExchange(ref _completionSource, completionSource, null) != null)
            {
                throw new InvalidOperationException(LocalizedStrings.OnlyOneMediaOperationCanBeActiveAtATime);
            }

            var intent = new Intent(Intent.ActionGetContent);
            intent.SetType("*/*");
            intent.AddCategory(Intent.CategoryOpenable);

            CrossCurrentActivity.Current
                                .Activity
                                .StartActivityForResult(Intent.CreateChooser(intent, LocalizedStrings.SelectAFile), FILE_PICK_RC);

            EventHandler<FileSelectedEventArgs> handler = null;
            EventHandler cancelledHandler = null;

            // Both handlers clear the slot with Exchange, so only the first to run gets the
            // completion source. Each then detaches both handlers from the shared callbacks so
            // later selections do not complete an old task.
            handler = (s, e) =>
            {
                var tcs = Interlocked.Exchange(ref _completionSource, null);

                _callbacks.FileSelected -= handler;
                _callbacks.FileSelectCanceled -= cancelledHandler;

                tcs?.SetResult(e.Result);
            };

            // A cancel completes the task with null rather than faulting it, so callers must treat
            // a null result as no file chosen.
            cancelledHandler = (s, e) =>
            {
                var tcs = Interlocked.Exchange(ref _completionSource, null);

                _callbacks.FileSelected -= handler;
                _callbacks.FileSelectCanceled -= cancelledHandler;

                tcs?.SetResult(null);
            };

            _callbacks.FileSelectCanceled += cancelledHandler;
            _callbacks.FileSelected += handler;

            return _completionSource.Task;
        }

        /// <summary>
        /// Fire-and-forget: any failure while building or starting the intent is swallowed and
        /// nothing is shown, including download errors or a missing viewer app.
        /// </summary>
        public async void OpenFile(FileSource fileSource)
        {
            try
            {
                var viewIntent = await GetViewIntent(fileSource);
                CrossCurrentActivity.Current.Activity.StartActivity(viewIntent);
            }
            catch (Exception)
            {
            }
        }

        private static string GetApplicationType(string fileExtension)
        {
            try
            {
                // Strips every dot, so ".pdf" becomes "pdf" for the MIME lookup. A null extension
                // makes Replace throw, and the catch turns that into the wildcard type.
                fileExtension = fileExtension.Replace(".", string.Empty);
                var mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(fileExtension);
                return mimeType ?? "*/*";
            }
            catch
            {
                return "*/*";
            }
        }

        private async Task<Intent> GetViewIntent(FileSource fileSource)
        {
            // Three cases are handled: a remote URL an installed app can view directly, a remote
            // URL that must be downloaded first, and a file already on the device.
            if (string.IsNullOrWhiteSpace(fileSource.LocalSourcePath))
            {
                var intent = new Intent(Intent.ActionView).SetDataAndType(global::Android.Net.Uri.Parse(fileSource.RemoteSourceUrl), GetApplicationType(Path.GetExtension(fileSource.FileName)));

                // ResolveActivity returns null when no installed app handles a VIEW of this URL
                // with the guessed MIME type, and that triggers the download path.
                if (intent.ResolveActivity(global::Android.App.Application.Context.PackageManager) != null)
                {
                    return Intent.CreateChooser(intent, LocalizedStrings.SelectAppToViewAttachment);
                }
                else
                {
                    //Need to download and save the file so we can give Android a Uri, which will then let check if there's an app that can open it.
                    var file = global::Android.OS.Build.VERSION.SdkInt < global::Android.OS.BuildVersionCodes.Q
                                   ? new Java.IO.File(global::Android.OS.Environment.ExternalStorageDirectory, "VelraNia")
                                   : new Java.IO.File(global::Android.App.Application.Context.GetExternalFilesDir(string.Empty), "VelraNia");

                    if (!file.Exists())
                    {
                        file.Mkdirs();
                    }

                    var tempFile = new Java.IO.File(file, fileSource.FileName);

                    tempFile.DeleteOnExit(); //Not sure why Android doesn't delete the file when the app closes

                    // An old copy with the same name is removed so the freshly downloaded bytes
                    // are used. If Delete fails, the existing file is kept and opened as is.
                    if (tempFile.Exists())
                    {
                        tempFile.Delete();
                    }

                    if (!tempFile.Exists())
                    {
                        var bytes = await _webApi.GetByteArrayAsync(fileSource.RemoteSourceUrl);

                        using (var outputStream = new Java.IO.FileOutputStream(tempFile))
                        {
                            await outputStream.WriteAsync(bytes);
                            outputStream.Close();
                        }
                    }

                    // The downloaded file is shared through FileContentProvider with a read grant,
                    // because the viewer app receives a content Uri rather than a raw path.
                    var uri = FileContentProvider.GetFileUri(tempFile);
                    var uriIntent = new Intent(Intent.ActionView).SetDataAndType(uri, GetApplicationType(Path.GetExtension(fileSource.FileName))).AddFlags(ActivityFlags.GrantReadUriPermission);

                    return Intent.CreateChooser(uriIntent, LocalizedStrings.SelectAppToViewAttachment);
                    //We know there's no app available for the file, downloaded it, and have it "temporarily" stored on the device.
                    //File will be deleted when app closes, or when Android thinks it should be deleted.
                }
            }
            else
            {
                var file = new Java.IO.File(fileSource.LocalSourcePath);
                var uri = FileContentProvider.GetFileUri(file);
                var intent = new Intent(Intent.ActionView).SetDataAndType(uri, GetApplicationType(Path.GetExtension(fileSource.FileName))).SetFlags(ActivityFlags.GrantReadUriPermission);
                return Intent.CreateChooser(intent, LocalizedStrings.SelectAppToViewAttachment);
            }
        }
    }

    public class FileSelectedEventArgs : EventArgs
    {
        public FileSelectionResult Result { get; }

        public FileSelectedEventArgs(FileSelectionResult result)
        {
            Result = result;
        }
    }

    /// <summary>
    /// Class used for passing events from the MainActivity to the file selector.
    /// (An alternative approach would be to create a static class or singleton, but that
    /// seems a bit more hacky in that it requires static/singelton structures in the Core/UWP projects!)
    /// </summary>
    public class FileSelectorCallbacks
    {
        public event EventHandler<FileSelectedEventArgs> FileSelected;
        public event EventHandler FileSelectCanceled;

        public void InvokeFileSelected(object sender, FileSelectedEventArgs args)
        {
            FileSelected?.Invoke(sender, args);
        }

        public void InvokeFileSelectCanceled(object sender)
        {
            FileSelectCanceled?.Invoke(sender, EventArgs.Empty);
        }
    }
}
