using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Android.Content;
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
                var documentId = Android.Provider.DocumentsContract.GetDocumentId(Uri);
                // NumberStyles.None accepts digits only, so an id of "42" counts as a download id
                // while "a:42" does not.
                var isDownloadId = long.TryParse(documentId, NumberStyles.None, CultureInfo.InvariantCulture, out _);

                // Replace all non-numeric chars
                documentId = Regex.Replace(documentId, "[^0-9]", string.Empty, RegexOptions.None,
                    TimeSpan.FromSeconds(10));

                // A non-numeric id yields no URI, so no data query runs and Path stays null.
                var finalUri = isDownloadId
                    ? ContentUris.WithAppendedId(Uri.Parse("content://downloads/my_downloads"),
                        long.Parse(documentId))
                    : null;

                // Path stays null whenever the query returns no rows.
                string path = null;
                var projection = new[] { DATA };

                // There is a download provider that may provide a path via a query.
                using (var dataCursor =
                       finalUri == null ? null : Context?.ContentResolver?.Query(finalUri, projection, null, null, null)!)
                {
                    // A null Context or ContentResolver makes the cursor null, which this check
                    // handles. The using block disposes the cursor after the single read.
                    if (dataCursor != null && dataCursor.MoveToFirst())
                    {
                        var columnIndex = dataCursor.GetColumnIndex(DATA);
                        path = dataCursor.GetString(columnIndex);
                    }
                }

                return new FileSelectionResult
                {
                    FileName = Name,
                    Path = path,
                    SizeInBytes = Size,
                    Source = GetStream()
                };
            }

            throw NotFound();
        }
    }
}
