/*
 * Resolves media document URIs. The type before the colon in the document id selects the
 * MediaStore collection for images, video or audio. Once the base cursor opens, it queries that
 * collection by the id after the colon to read the DATA column as Path. If no cursor opens, it
 * throws the base NotFound exception.
 */
using Android.Content;
using Android.OS;
using VelraNia.Mobile.FileResolution;
using Environment = Android.OS.Environment;
using Uri = Android.Net.Uri;

namespace VelraNia.Mobile.Droid.Implementations.FileResolution.Resolvers
{
    internal sealed class MediaDocumentFileResolver : AndroidFileResolver
    {
        public MediaDocumentFileResolver(Context context, Uri uri) : base(context, uri)
        {
        }

        public override FileSelectionResult GetFile()
        {
            var documentId = Android.Provider.DocumentsContract.GetDocumentId(Uri);
            var split = documentId.Split(':');
            // An id of "image:42" gives type "image" and row id "42". Lowercasing lets "IMAGE:42"
            // match as well.
            var type = split[0].ToLower();
            Uri baseUri = null;

            // Any other type leaves baseUri null, so no query runs and Path stays null.
            switch (type)
            {
                case "image":
                    baseUri = Android.Provider.MediaStore.Images.Media.ExternalContentUri;
                    break;
                case "video":
                    baseUri = Android.Provider.MediaStore.Video.Media.ExternalContentUri;
                    break;
                case "audio":
                    baseUri = Android.Provider.MediaStore.Audio.Media.ExternalContentUri;
                    break;
            }

            if (OpenCursor())
            {
                string path = null;

                if (baseUri != null)
                {
                    // The query selects the single row whose _id equals the part after the colon
                    // and reads only the DATA column. The using declaration disposes the cursor
                    // when the block ends.
                    using var dataCursor = Context.ContentResolver.Query(baseUri, new[] {DATA }, "_id=?",
                        new[] { split[1] }, null);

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
