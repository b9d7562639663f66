/*
 * Resolves a picked URI into a FileSelectionResult by trying two lookups in turn. It first opens
 * the base cursor and takes the name, the size and the "_data" column as the path. If no cursor
 * opens, it looks up the URI's path through the storage utilities. If both fail, it throws
 * SourceNotSupportedException. Every successful result takes its stream from GetStream.
 */
using System;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Droid.Implementations.FileResolution.Resolvers
{
    public sealed class DefaultFileResolver : AndroidFileResolver
    {
        private readonly IStorageUtils _storageUtils;

        public DefaultFileResolver(Android.Content.Context context, Android.Net.Uri uri, IStorageUtils storageUtils) : base(context, uri)
        {
            _storageUtils = storageUtils;
        }

        public override FileSelectionResult GetFile()
        {
            if (OpenCursor())
            {
                return new FileSelectionResult
                {
                    FileName = Name,
                    Path = GetString("_data"),
                    SizeInBytes = Size,
                    Source = GetStream()
                };
            }

            var fileInfo = _storageUtils.GetFileInfo(Uri.Path);

            if (fileInfo != null)
            {
                return new FileSelectionResult
                {
                    FileName = fileInfo.Name,
                    Path = fileInfo.FullPathAndName,
                    SizeInBytes = fileInfo.SizeInBytes,
                    Source = GetStream()
                };
            }

            // Finally, throw this exception to at least get some logs for the unsupported source.
            throw new SourceNotSupportedException();
        }
    }
}
