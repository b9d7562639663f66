/*
 * Integer size limits named for full-size image and thumbnail resizing.
 */
namespace VelraNia.Mobile.Storage
{
    public class StorageConstants
    {
        public const int ImageResizeFactor = 1280;
        public const int ThumbnailResizeFactor = 255;
    }
}
