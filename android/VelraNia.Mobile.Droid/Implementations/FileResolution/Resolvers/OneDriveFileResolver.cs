/*
 * Resolves a URI using only the base cursor's name and size plus the stream. No Path is set, so it
 * keeps its default. If no cursor opens, it throws the base NotFound exception.
 */
using Android.Content;
using VelraNia.Mobile.FileResolution;
using Uri = Android.Net.Uri;

namespace VelraNia.Mobile.Droid.Implementations.FileResolution.Resolvers
{
    internal sealed class OneDriveFileResolver : AndroidFileResolver
    {
        public OneDriveFileResolver(Context context, Uri uri) : base(context, uri)
        {
        }

        public override FileSelectionResult GetFile()
        {
            if (OpenCursor())
            {
                return new FileSelectionResult
                {
                    FileName = Name,
                    SizeInBytes = Size,
                    Source = GetStream()
                };
            }

            throw NotFound();
        }
    }
}
