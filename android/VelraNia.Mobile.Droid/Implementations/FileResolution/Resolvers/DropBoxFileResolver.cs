/*
 * Resolves a URI through the base cursor, taking the name, size and stream and reading the
 * provider's "path" column as the path. If no cursor opens, it throws the base NotFound exception.
 */
using Android.Content;
using VelraNia.Mobile.FileResolution;
using Uri = Android.Net.Uri;

namespace VelraNia.Mobile.Droid.Implementations.FileResolution.Resolvers
{
    internal sealed class DropBoxFileResolver : AndroidFileResolver
    {
        private const string PATH_COL_NAME = "path";

        public DropBoxFileResolver(Context ctx, Uri uri) : base(ctx, uri)
        {
        }

        public override FileSelectionResult GetFile()
        {
            if (OpenCursor())
            {
                var path = GetString(PATH_COL_NAME);

                return new FileSelectionResult
                {
                    FileName = Name,
                    SizeInBytes = Size,
                    Path = path,
                    Source = GetStream()
                };
            }

            throw NotFound();
        }
    }
}
