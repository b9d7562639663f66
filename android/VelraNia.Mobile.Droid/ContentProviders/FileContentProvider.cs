/*
 * Declares the app's FileProvider and builds content URIs for local files, so other apps can be
 * granted access to those files.
 */
using Java.IO;

using Android.App;
using Android.Content;
using Android.Database;
using Android.Net;
using AndroidX.Core.Content;
using System;

namespace VelraNia.Mobile.Droid.ContentProviders
{
    [ContentProvider(new[] { "${applicationId}.provider" },
        Exported = false,
        GrantUriPermissions = true)]
    [MetaData("android.support.FILE_PROVIDER_PATHS", Resource = "@xml/provider_paths")]
    public class FileContentProvider : FileProvider 
    {
        public static string Authority => Application.Context.PackageName + ".provider";

        public static Android.Net.Uri GetFileUri(File file)
        {
            // Throws if the file lies outside the paths listed in provider_paths.
            return FileProvider.GetUriForFile(Application.Context, Authority, file);
        }

    }
}
