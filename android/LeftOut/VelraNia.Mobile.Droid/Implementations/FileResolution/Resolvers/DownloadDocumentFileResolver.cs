/*
 * Resolves documents from the system Downloads provider. Name and size come from the document
 * cursor and the content is copied in full. A file path is looked up separately only when the
 * document id is a plain download number; other ids give a result whose Path is null.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Net;
using Android.Provider;
using VelraNia.Mobile.FileResolution;
using Uri = Android.Net.Uri;

namespace VelraNia.Mobile.Droid.Implementations.FileResolution.Resolvers
{
    internal sealed class DownloadDocumentFileResolver : AndroidFileResolver
    {
        public DownloadDocumentFileResolver(Context context, Uri uri) : base(context, uri)
        {
        }

        public override FileSelectionResult GetFile()
        {
            if (OpenCursor())
            {
                var documentId = DocumentsContract.GetDocumentId(Uri);
                // NumberStyles.None accepts digits only, with no sign, spaces or separators. So
                // "1234" qualifies while "raw:/storage/file.pdf" or "msf:12" does not.
                var isDownloadId = long.TryParse(documentId, NumberStyles.None, CultureInfo.InvariantCulture, out _);

                documentId = Regex.Replace(documentId, "[^0-9]", ""); // trim to be safe

                var contentUri = isDownloadId
                    ? ContentUris.WithAppendedId(
                        Uri.Parse("content://downloads/my_downloads"),
                        long.Parse(documentId))
                    : null;

                var projection = new []
                {
                    MediaStore.Images.Media.InterfaceConsts.Data
                };

                // Queries only the data column. A null URI, a null cursor or an empty one all
                // leave filePath null.
                var res = contentUri == null ? null : Context.ContentResolver.Query(contentUri, projection, null, null, null);

                string filePath = null;
                if (res != null && res.MoveToFirst())
                {
                    using (res)
                    {
                        var columnIndex = res.GetColumnIndex(MediaStore.Images.Media.InterfaceConsts.Data);
                        filePath = res.GetString(columnIndex);
                    }
                }

                return new FileSelectionResult
                {
                    FileName = Name,
                    Path = filePath,
                    SizeInBytes = Size,
                    Source = GetStream()
                };
            }

            throw NotFound();
        }
    }
}
