/*
 * Turns a file path, byte array or stream into an attachment ready for upload, as either an image
 * or a plain-file subclass. The content type comes from the file name's extension via
 * ContentTypes, not from the bytes. Images go through the supplied resizer, whose full-size and
 * thumbnail bytes are stored on ImageAttachmentSource, while other files keep their bytes
 * unchanged. Stream inputs are read fully into arrays and then follow the byte-array path.
 */
using System.IO;

namespace VelraNia.Mobile.Storage
{
    public abstract class AttachmentSource
    {
        public string FileName { get; private set; }

        public FileContentType FileType { get; private set; }

        public byte[] File { get; private set; }

        protected AttachmentSource(byte[] file, string fileName, FileContentType contentType)
        {
            File = file;
            FileName = fileName;
            FileType = contentType;
        }

        /// <summary>
        /// Returns null for anything the given type does not mark as an image. The image is built
        /// without a lightbox, so Lightbox stays null. The stored name is the path's last segment.
        /// </summary>
        public static AttachmentSource ImageFromPath(string filePath, FileContentType fileType, IImageResizer resizer)
        {
            if (fileType.Type == FileContentType.FileType.Image)
            {
                var resizedImages = resizer.ResizeAndThumbnail(filePath, fileType);
                var fileInfo = new FileInfo(filePath);

                return new ImageAttachmentSource(resizedImages.FullSize, resizedImages.ThumbnailSize, fileInfo.Name,
                    fileType);
            }
            else
            {
                return null;
            }
        }

        public static AttachmentSource FromByteArray(byte[] file, string fileName, IImageResizer resizer)
        {
            return FromByteArray(file, new byte[0], fileName, resizer);
        }

        /// <summary>
        /// Example: "scan.JPG" maps to JPEG, an image, so the bytes are resized; "notes.pdf" maps
        /// to PDF and is wrapped as given. An unknown extension gets FileContentType.Null, of type
        /// Other, so it becomes a plain file.
        /// </summary>
        public static AttachmentSource FromByteArray(byte[] file, byte[] lightbox, string fileName, IImageResizer resizer)
        {
            var fileType = ContentTypes.Get(fileName);

            if (fileType.Type == FileContentType.FileType.Image)
            {
                var imageBytes = resizer.ResizeAndThumbnail(file, fileType);

                return new ImageAttachmentSource(imageBytes.FullSize, imageBytes.ThumbnailSize, lightbox, fileName, fileType);
            }
            else
            {
                return new FileAttachmentSource(file, fileName, fileType);
            }
        }

        public static AttachmentSource FromStream(Stream stream, string fileName, IImageResizer resizer)
        {
            return FromStream(stream, null, fileName, resizer);
        }

        // Lightbox image optional
        public static AttachmentSource FromStream(Stream stream, Stream lightboxStream, string fileName, IImageResizer resizer)
        {
            byte[] byteArray;
            // Defaults to an empty array so a missing lightbox reaches FromByteArray as zero
            // bytes, which StorageManager skips when uploading.
            byte[] byteLightbox = new byte[0];

            if (stream is MemoryStream memoryStream)
            {
                // ToArray copies the whole buffer whatever the current Position, while the reader
                // branch reads from the current position onward.
                byteArray = memoryStream.ToArray();
            }
            else
            {
                using var binaryReader = new BinaryReader(stream);

                // Reads at most int.MaxValue bytes; disposing the reader also disposes the
                // caller's stream.
                byteArray = binaryReader.ReadBytes(stream.Length > int.MaxValue ? int.MaxValue : (int)stream.Length);
            }

            if (lightboxStream != null)
            {
                if (lightboxStream is MemoryStream lightboxMemoryStream)
                {
                    byteLightbox = lightboxMemoryStream.ToArray();
                }
                else
                {
                    using var binaryReader = new BinaryReader(lightboxStream);

                    byteLightbox = binaryReader.ReadBytes(lightboxStream.Length > int.MaxValue ? int.MaxValue : (int)lightboxStream.Length);
                }
            }

            return FromByteArray(byteArray, byteLightbox, fileName, resizer);
        }

        /// <summary>
        /// Calls the resizer only when the type is resizable or thumbnailable; otherwise it returns
        /// the original bytes as FullSize with no thumbnail.
        /// </summary>
        private static ResizeAndThumbnailResult ResizeAndThumbnail(byte[] imageBytes, FileContentType fileType, IImageResizer imageResizer)
        {
            if (fileType.IsResizable || fileType.IsThumbnailable)
            {
                return imageResizer.ResizeAndThumbnail(imageBytes, fileType);
            }
            
            return new ResizeAndThumbnailResult { FullSize = imageBytes };
        }
    }
}
