/*
 * Carries the full-size and thumbnail image bytes returned by an image resizer.
 */
namespace VelraNia.Mobile.Storage
{
    public class ResizeAndThumbnailResult
    {
        public byte[] FullSize { get; set; }

        public byte[] ThumbnailSize { get; set; }
    }
}
