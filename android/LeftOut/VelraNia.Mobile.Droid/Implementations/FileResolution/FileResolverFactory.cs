/*
 * Picks the AndroidFileResolver subclass that can read a picked URI. It matches first on the
 * lowercased URI authority and then on the URI scheme. On API 19 and above, the three system
 * document-provider authorities are checked first. The cloud-provider authorities are checked on
 * every version. Anything unmatched falls back by scheme to a local-file, resource or default
 * resolver.
 */
using Android.Content;
using Android.Net;
using Android.OS;
using VelraNia.Mobile.FileResolution;

namespace VelraNia.Mobile.Droid.Implementations.FileResolution
{
    public class FileResolverFactory
    {
        public Resolvers.AndroidFileResolver GetFileResolver(Uri uri)
        {
            // API 19 brought the document-provider URIs. On older devices those authorities skip
            // the first switch and are matched by scheme instead.
            var isKitKat = (int)Build.VERSION.SdkInt >= 19;
            // Lowercasing makes the case labels match however the provider cased its authority;
            // "Com.Dropbox.Android.FileCache" still selects the Dropbox resolver.
            var uriAuthority = uri.Authority.ToLower();
            var context = Android.App.Application.Context;

            if (isKitKat)
            {
                switch (uriAuthority)
                {
                    case "com.android.externalstorage.documents":
                        return new Resolvers.ExternalStorageFileResolver(context, uri);

                    case "com.android.providers.downloads.documents":
                        return new Resolvers.DownloadDocumentFileResolver(context, uri);

                    case "com.android.providers.media.documents":
                        return new Resolvers.MediaDocumentFileResolver(context, uri);
                }
            }

            switch (uriAuthority)
            {
                case "com.microsoft.skydrive.content.storageaccessprovider":
                case "com.microsoft.skydrive.content.external":
                    return new Resolvers.OneDriveFileResolver(context, uri);

                case "com.google.android.apps.docs.storage":
                    return new Resolvers.GoogleDriveFileResolver(context, uri);

                case "com.dropbox.android.filecache":
                    return new Resolvers.DropBoxFileResolver(context, uri);

                // Example: a "file" URI with no recognised authority gets LocalFileResolver, while
                // an unrecognised "content" URI gets DefaultFileResolver.
                default:
                    switch (uri.Scheme)
                    {
                        case "file":
                            return new Resolvers.LocalFileResolver(context, uri);

                        case "android.resource":
                            return new Resolvers.ResourceFileResolver(context, uri);

                        default:
                            return new Resolvers.DefaultFileResolver(context, uri);
                    }
            }
        }
    }
}
