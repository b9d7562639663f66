/*
 * Declares resizing with thumbnailing for an image given as bytes or a file path.
 */
namespace VelraNia.Mobile.Storage
{
    public interface IImageResizer
    {
        ResizeAndThumbnailResult ResizeAndThumbnail(byte[] imageData, FileContentType originalFileType);
        ResizeAndThumbnailResult ResizeAndThumbnail(string filePath, FileContentType originalFileType);
    }
}
