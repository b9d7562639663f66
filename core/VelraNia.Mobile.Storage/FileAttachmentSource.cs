/*
 * Plain-file attachment that keeps the original bytes, name and content type, with no thumbnail or
 * lightbox.
 */
namespace VelraNia.Mobile.Storage
{
    internal sealed class FileAttachmentSource : AttachmentSource
    {
        public FileAttachmentSource(byte[] file, string fileName, FileContentType contentType)
            : base(file, fileName, contentType)
        {
        }
    }
}
