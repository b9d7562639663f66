/*
 * Holds string constants for telling apart file and document URIs on Android: provider
 * authorities, URI schemes and prefixes for document ids.
 */
using Android.Content;
using Android.Provider;
using AndroidX.AppCompat.App;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Droid.Implementations.FileResolution
{
	static class Constants
	{
		/// <summary>
		/// These are the authority parts of content URIs from the system storage, downloads and
		/// media document providers and from cloud storage apps.
		/// </summary>
		internal static class Authorities
		{
			public const string ExternalStorage = "com.android.externalstorage.documents";
			public const string DownloadDocs = "com.android.providers.downloads.documents";
			public const string MediaDocs = "com.android.providers.media.documents";
			public const string GoogleDrive = "com.google.android.apps.docs.storage";
			public const string OneDrive = "com.microsoft.skydrive.content.storageaccessprovider";
			public const string OneDriveExternal = "com.microsoft.skydrive.content.external";
			public const string DropBox = "com.dropbox.android.filecache";
        }

		/// <summary>
		/// These are URI schemes: plain file paths, content provider URIs and app resource URIs.
		/// </summary>
		internal static class Schemes
        {
			public const string File = "file";
			public const string Content = "content";
			public const string Resource = "android.resource";
        }

		/// <summary>
		/// These match the part before the colon in document ids, for example "primary" for main
		/// external storage or "image" in a media id of the form "image:…".
		/// </summary>
		internal static class FileTypes
        {
			public const string Primary = "primary";
			public const string Image = "image";
			public const string Video = "video";
			public const string Audio = "audio";
        }
    }
}
