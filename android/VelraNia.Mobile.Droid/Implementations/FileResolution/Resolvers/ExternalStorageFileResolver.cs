/*
 * Resolves external-storage document URIs by turning the document id into a file path and opening
 * the file directly rather than through a content resolver. Only the primary volume is handled,
 * and any other volume throws the base NotFound exception.
 */
using System;
using System.IO;
using Android.Content;
using Android.OS;
using Android.Provider;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Storage;
using Environment = Android.OS.Environment;
using Uri = Android.Net.Uri;

namespace VelraNia.Mobile.Droid.Implementations.FileResolution.Resolvers
{
    internal sealed class ExternalStorageFileResolver : AndroidFileResolver
    {
        private readonly IStorageUtils _storageUtils;

        public ExternalStorageFileResolver(Context context, Uri uri, IStorageUtils storageUtils) : base(context, uri)
        {
            _storageUtils = storageUtils;
        }

        public override FileSelectionResult GetFile()
        {
            var documentId = DocumentsContract.GetDocumentId(Uri);
            // A document id of "primary:Download/a.pdf" splits into type "primary" and
            // "Download/a.pdf", which is appended to the external storage directory after a slash.
            var split = documentId.Split(':');
            var type = split[0];
            if ("primary".Equals(type, StringComparison.OrdinalIgnoreCase))
            {
                var path = Environment.ExternalStorageDirectory + "/" + split[1];
                // The file is opened before the file info lookup, so a missing file throws here.
                var argument = File.OpenRead(path);
                // When no file info comes back, FileName is null and SizeInBytes falls back to -1.
                var fileInfo = _storageUtils.GetFileInfo(path);

                return new FileSelectionResult
                {
                    FileName = fileInfo?.Name,
                    Path = path,
                    SizeInBytes = fileInfo?.SizeInBytes ?? -1,
                    Source = argument
                };
            }

            throw NotFound();
        }
    }
}
