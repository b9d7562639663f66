using Android.Net;
using VelraNia.Mobile.Droid.Implementations.FileResolution.Resolvers;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Droid.Implementations.FileResolution
{
    public class FileResolverFactory
    {
        /// <summary>
        /// Determines which file resolver to use based on authority in the Uri and
        /// version of the Android OS.
        /// 
        /// Works off the following examples:
        /// 1) Resource Uri for external drive content - Uri uri = Uri.parse("content://com.android.externalstorage.documents/document/primary%3Apictures%2Fsample.jpg");
        /// 2) File Uri for download file             - Uri uri = Uri.parse("content://com.android.providers.downloads.documents/document/103");
        /// 3) Resource Uri for "recent" media        - Uri uri = Uri.parse("content://com.android.providers.media.documents/document/image%3A22490");
        /// 4) Resource Uri for "recent" OneDrive     - Uri uri = Uri.parse("content://com.microsoft.skydrive.content.storageaccessprovider/document/com.microsoft.skydrive.content.StorageAccessProvider%2Fdrives%2Fme%2Fitems%2FauthorityId!sid!cid%2Foperations%2F"));
        /// 5) Resource Uri for "recent" DropBox      - content://com.dropbox.android.filecache/document/_data_data_xen%2Ffiles%2Fscratch%2F1%2Ffiles%2FNikon%20Logo%201024x767.jpg
        /// 6) Resource Uri for "recent" Google Drive: Uri uri = Uri.parse("content://com.google.android.apps.docs.storage/document/acc%3D1%3Bdoc%3Dencoded%3DulNKJjn48KDuc8iQeZC3C4Q"));
        /// 7) Resource Uri for "older" media        - Uri uri = Uri.parse("content://com.android.providers.media.documents/document/image%3A1939");
        /// 8) File Uri for attached file in sent/inbox folder              - content://com.android.email.attachmentprovider/1/48/RAW
        /// 9) Local File Uri for attached file on sent/inbox/draft folder  - file:///data/data/com.android.email/cache/.image2010573881.tmp
        /// 10) Local File Uri for sent file                                - file:///var/email/storage/1346338547/49/Screenshot_20191017-184138_VelraNia_Mobile.jpg
        /// 11) Resource Uri from camera                                    - content://media/external/images/media/53293
        /// 12) Resource Uri for selected media                             - content://media/external/images/media/53291
        /// 13) Local File for gmail attachments                            - file:///data/data/com.google.android.gm/cache/@gmail-temp_attachment16269291448567919161..
        /// 
        /// 
        /// Note: #8 will not work if the email is still on the email server,
        /// but the attachment has not yet been downloaded to the device.
        /// (Or if it has been deleted from the device and is removed from local cache)
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public AndroidFileResolver GetFileResolver(Uri uri, IStorageUtils storageUtils)
        {
            // The three document-provider authorities are matched only from KitKat (API 19) on;
            // older versions go straight to the cloud and scheme checks.
            var hasApi19 = global::Android.OS.Build.VERSION.SdkInt >= global::Android.OS.BuildVersionCodes.Kitkat;
            // The authority is lower-cased so the case labels match however the provider
            // capitalises it; the scheme check below is not lower-cased.
            var authority = uri.Authority.ToLower();
            var ctx = global::Android.App.Application.Context;

            if (hasApi19)
            {
                // The first match wins: known authorities are tried before the scheme, so a file
                // or resource Uri is only looked at when no authority matched.
                switch (authority)
                {
                    case "com.android.externalstorage.documents":
                        return new ExternalStorageFileResolver(ctx, uri, storageUtils);
                    case "com.android.providers.downloads.documents":
                        return new DownloadDocumentFileResolver(ctx, uri);
                    case "com.android.providers.media.documents":
                        return new MediaDocumentFileResolver(ctx, uri);
                }
            }

            // Cloud providers are matched on every API level, and both OneDrive authorities share
            // one resolver.
            switch (authority)
            {
                case "com.microsoft.skydrive.content.storageaccessprovider":
                case "com.microsoft.skydrive.content.external":
                    return new OneDriveFileResolver(ctx, uri);
                case "com.google.android.apps.docs.storage":
                    return new GoogleDriveFileResolver(ctx, uri);
                case "com.dropbox.android.filecache":
                    return new DropBoxFileResolver(ctx, uri);
            }

            // Only the exact lower-case schemes "file" and "android.resource" are recognised here.
            switch (uri.Scheme)
            {
                case "file":
                    return new LocalFileResolver(ctx, uri, storageUtils);
                case "android.resource":
                    return new ResourceFileResolver(ctx, uri);
            }

            // Any other Uri falls through to here, including the camera and media-store Uris (#11,
            // #12), email attachments (#8) and document Uris on pre-KitKat devices.
            return new DefaultFileResolver(ctx, uri, storageUtils);
        }
    }
}
