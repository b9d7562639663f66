/*
 * Opens the system picker for any openable file and completes a task when FileSelectorCallbacks
 * reports a picked result or a cancellation. Only one selection can be pending: its
 * TaskCompletionSource sits in a shared field that is claimed atomically and cleared by whichever
 * callback fires first. OpenFile hands a file to another app for viewing. It uses the local file
 * when one is known, and otherwise the remote URL or a downloaded copy under external storage,
 * exposed through FileContentProvider.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Webkit;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.FileResolution;
using Java.IO;
using Path = System.IO.Path;
using Uri = Android.Net.Uri;
using Plugin.CurrentActivity;

namespace VelraNia.Mobile.Droid.Implementations
{
    public class FileSelector : IFileSelector
    {
        /// <summary>
        /// Request code passed to StartActivityForResult, so the activity's result handler can tell
        /// this pick apart from other requests.
        /// </summary>
        public const int FILE_PICK_RC = 2000;
        private readonly FileSelectorCallbacks _callbacks;

        /// <summary>
        /// Non-null exactly while a selection is pending: SelectFileAsync sets it and the
        /// completion handlers clear it.
        /// </summary>
        private TaskCompletionSource<FileSelectionResult> _completionSource;

        public FileSelector(FileSelectorCallbacks callbacks)
        {
            _callbacks = callbacks;
        }

        public Task<FileSelectionResult> SelectFileAsync()
        {
            TaskCompletionSource<FileSelectionResult> tcs = new TaskCompletionSource<FileSelectionResult>();
            // Stores the new source only if the field is null. A second call made before the first
            // completes throws instead of replacing the pending task.
            if (Interlocked.CompareExchange(ref _completionSource, tcs, null) != null)
            {
                throw new InvalidOperationException("Only one media operation can be active at a time.");
            }
            Intent intent = new Intent(Intent.ActionGetContent);

            intent.SetType("*/*");
            intent.AddCategory(Intent.CategoryOpenable);

            // The picker result arrives later, so attaching the handlers after starting the
            // activity still catches it.
            CrossCurrentActivity.Current.Activity.StartActivityForResult(Intent.CreateChooser(intent, "Select a file"), FILE_PICK_RC);

            EventHandler<FileSelectedEventArgs> handler = null;
            EventHandler cancelledHandler = null;

            handler = (s, e) =>
            {
                // Swapping the field to null both claims the source and frees the selector for the
                // next call. If the other handler already claimed it, tcs1 is null and no result
                // is set twice.
                var tcs1 = Interlocked.Exchange(ref _completionSource, null);

                _callbacks.FileSelected -= handler;
                // Removing both handlers stops this pick's handlers from completing a later
                // selection.
                _callbacks.FileSelectCanceled -= cancelledHandler;

                tcs1?.SetResult(e.Result);
            };

            cancelledHandler = (s, e) => {
                var tcs2 = Interlocked.Exchange(ref _completionSource, null);

                _callbacks.FileSelected -= handler;
                _callbacks.FileSelectCanceled -= cancelledHandler;

                // A cancellation completes the task with a null result rather than faulting or
                // cancelling it.
                tcs2?.SetResult(null);
            };

            _callbacks.FileSelectCanceled += cancelledHandler;
            _callbacks.FileSelected += handler;

            return _completionSource.Task;
        }

        /// <summary>
        /// Any exception from building or starting the intent, including a failed download, is
        /// caught here and goes no further, so the caller gets no signal.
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
                fileExtension = fileExtension.Replace(".", "");
                return MimeTypeMap.Singleton.GetMimeTypeFromExtension(fileExtension) ?? "*/*";
            }
            catch
            {
                return "*/*";
            }
        }

        private async Task<Intent> GetViewIntent(FileSource fileSource)
        {
            if (string.IsNullOrWhiteSpace(fileSource.LocalSourcePath))
            {
                var fallbackIntent = new Intent(Intent.ActionView)
                    .SetDataAndType(Uri.Parse(fileSource.RemoteSourceUrl), GetApplicationType(Path.GetExtension(fileSource.FileName)));

                // Uses the remote URL directly when an installed app can handle it; only otherwise
                // is the file downloaded.
                if (fallbackIntent.ResolveActivity(Android.App.Application.Context.PackageManager) != null)
                {
                    return Intent.CreateChooser(fallbackIntent, "Select App to View Attachment");
                }

                var dir = new File(Android.OS.Environment.ExternalStorageDirectory, "VelraNia");
                if (!dir.Exists())
                {
                    dir.Mkdirs();
                }

                // Path.GetFileName keeps only the last segment of FileName, so the copy lands
                // directly in the VelraNia folder.
                var file = new File(dir, Path.GetFileName(fileSource.FileName));
                file.DeleteOnExit();
                // Any earlier copy is deleted, so the file is downloaded again on each call that
                // reaches this branch.
                if (file.Exists())
                {
                    file.Delete();
                }
                if (!file.Exists())
                {
                    var bytes = await App.WebApi.GetByteArrayAsync(fileSource.RemoteSourceUrl);
                    using (var fileOutputStream = new FileOutputStream(file))
                    {
                        await fileOutputStream.WriteAsync(bytes);
                        fileOutputStream.Close();
                    }
                }
                // Other apps get a content URI from FileContentProvider instead of the raw file
                // path, with a read grant on the intent.
                Uri uri = ContentProviders.FileContentProvider.GetFileUri(file);
                var tempIntent = new Intent(Intent.ActionView)
                    .SetDataAndType(uri, GetApplicationType(Path.GetExtension(fileSource.FileName)))
                    .AddFlags(ActivityFlags.GrantReadUriPermission);

                return Intent.CreateChooser(tempIntent, "Select App to View Attachment");
            }

            Uri localUri = ContentProviders.FileContentProvider.GetFileUri(new File(fileSource.LocalSourcePath));
            // SetFlags replaces any flags on the intent, leaving only the read grant.
            var intent = new Intent(Intent.ActionView)
                .SetDataAndType(localUri, GetApplicationType(Path.GetExtension(fileSource.FileName)))
                .SetFlags(ActivityFlags.GrantReadUriPermission);

            return Intent.CreateChooser(intent, "Select App to View Attachment");
        }
    }
}
