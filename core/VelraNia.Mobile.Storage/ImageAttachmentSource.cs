/*
 * Image attachment holding resized full-size bytes and a thumbnail; it has a lightbox only when
 * the second constructor is used, and otherwise Lightbox stays null.
 */
namespace VelraNia.Mobile.Storage
{
    internal sealed class ImageAttachmentSource : AttachmentSource
    {
        public byte[] Thumbnail { get; }

        public byte[] Lightbox { get; }

        public ImageAttachmentSource(byte[] file, byte[] thumbnail, string name, FileContentType contentType)
            : base(file, name, contentType)
        {
            Thumbnail = thumbnail;
        }

        public ImageAttachmentSource(byte[] file, byte[] thumbnail, byte[] lightbox, string name, FileContentType contentType)
            : this(file, thumbnail, name, contentType)
        {
            Lightbox = lightbox;
        }
    }
}
