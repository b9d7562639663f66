/*
 * Resolves a URI by passing its path component to the storage utilities, which supply the name,
 * full path and size, and takes the stream from GetStream. It has no cursor step and no fallback.
 */
using Android.Content;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Storage;
using Uri = Android.Net.Uri;

namespace VelraNia.Mobile.Droid.Implementations.FileResolution.Resolvers
{
    internal sealed class LocalFileResolver : AndroidFileResolver
    {
        private readonly IStorageUtils _storageUtils;

        public LocalFileResolver(Context context, Uri uri, IStorageUtils storageUtils) : base(context, uri)
        {
            _storageUtils = storageUtils;
        }

        public override FileSelectionResult GetFile()
        {
            var fileInfo = _storageUtils.GetFileInfo(Uri.Path);

            return new FileSelectionResult
            {
                FileName = fileInfo.Name,
                Path = fileInfo.FullPathAndName,
                SizeInBytes = fileInfo.SizeInBytes,
                Source = GetStream()
            };
        }
    }
}
