/*
 * Display model for a file attachment. The two factories build it from either the web API model or
 * the domain Attachment. Each derives the file type from the file name, a size label, a local
 * upload date text and an image URL. AsAttachment turns it back into a domain Attachment. The
 * thumbnail URL is kept privately because ImageUrl may hold a generic icon name instead.
 */
using System;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Storage;
using ApiVelrania = VelraNia.Mobile.Models;

namespace VelraNia.Mobile
{
    public class AttachmentModel
    {
        private const string GEN_FILE_ICO = "genericfileicon.png";
        private const string TEXT_ICO = "texticon.png";
        private const string PDF_ICO = "pdficon.png";
        private const string WORD_ICO = "mswordicon.png";
        private const string EXL_ICO = "msexcelicon.png";
        private const string ZIP_ICO = "zipicon.png";
        private const string VID_ICO = "videoicon.png";

        /// <summary>
        /// Holds the source thumbnail URL, possibly null, so AsAttachment can return it unchanged
        /// whatever ImageUrl shows.
        /// </summary>
        private string _originalThumbnailUrl;

        public Guid AttachmentId { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
        public string ImageUrl { get; set; }
        public FileContentType.FileType FileType { get; set; }
        public string UploadedDateFormatted { get; set; }

        public string FileName { get; set; }
        public int SizeBytes { get; set; }
        public string BlobName { get; set; }
        public string BlobUrl { get; set; }
        public string LocalPath { get; set; }
        public string ThumbnailUrl { get; set; }
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// The date is converted to local time before formatting. ImageUrl prefers the thumbnail
        /// and falls back to the blob URL when the thumbnail is null.
        /// </summary>
        public static AttachmentModel FromWebModel(ApiVelrania.AttachmentModel model, CSDateTimeFormat format)
        {
            var localDate = new CSDateTimeLocale(model.DateCreated.ToLocalTime(), format);
            var type = ContentTypes.GetFileType(model.FileName);

            return new AttachmentModel
            {
                Detail = GetDetail(model.SizeBytes),
                AttachmentId = model.AttachmentId,
                FileType = type,
                Title = model.FileName,
                ImageUrl = GetImageURl(type, model.ThumbnailUrl ?? model.BlobUrl),
                UploadedDateFormatted = localDate.FullDateTime,
                BlobName = model.BlobName,
                FileName = model.FileName,
                SizeBytes = model.SizeBytes,
                BlobUrl = model.BlobUrl,
                DateCreated = model.DateCreated,
                _originalThumbnailUrl = model.ThumbnailUrl
            };
        }

        /// <summary>
        /// Passes the inner Attachment to FromEntity, so a null inner attachment raises
        /// ArgumentNullException there.
        /// </summary>
        public static AttachmentModel FromClockEventAttachment(ClockEventAttachment ceAtt, CSDateTimeFormat format)
        {
            return FromEntity(ceAtt.Attachment, format);
        }

        public static AttachmentModel FromEntity(VelraNia.Mobile.Domain.Attachment attachment, CSDateTimeFormat format)
        {
            if (attachment == null) throw new ArgumentNullException("attachment was null");

            // ToLocalTime treats a DateTime of unspecified kind as UTC.
            var localDate = new CSDateTimeLocale(attachment.DateCreated.ToLocalTime(), format);
            var type = ContentTypes.GetFileType(attachment.FileName);

            AttachmentModel attachmentModel;
            // A failure while building the model adds the source attachment to the exception's
            // Data and rethrows with the stack trace kept.
            try
            {
                attachmentModel = new AttachmentModel
                {
                    Detail = GetDetail(attachment.SizeBytes),
                    ImageUrl = GetImageURl(type, attachment.ThumbnailUrl ?? attachment.BlobUrl),
                    Title = attachment.FileName,
                    AttachmentId = attachment.AttachmentId,
                    FileType = type,
                    UploadedDateFormatted = localDate.FullDateTime,
                    BlobName = attachment.BlobName,
                    FileName = attachment.FileName,
                    SizeBytes = attachment.SizeBytes,
                    DateCreated = attachment.DateCreated,
                    BlobUrl = attachment.BlobUrl,
                    LocalPath = attachment.LocalPath
                };
            }
            catch (Exception e)
            {
                e.Data.Add("attachment", attachment);
                throw;
            }
            // Set outside the try, just before return, so that AsAttachment can restore it.
            attachmentModel._originalThumbnailUrl = attachment.ThumbnailUrl;
            return attachmentModel;
        } 
        
        /// <summary>
        /// The file type is worked out again from FileName, and the thumbnail is the stored
        /// original, not ImageUrl.
        /// </summary>
        public Attachment AsAttachment()
        {
            return new Attachment
            {
                AttachmentId = AttachmentId,
                BlobName = BlobName,
                BlobUrl = BlobUrl,
                DateCreated = DateCreated,
                FileName = FileName,
                LocalPath = LocalPath,
                SizeBytes = SizeBytes,
                ThumbnailUrl = _originalThumbnailUrl,
                Type = ContentTypes.GetFileType(FileName)
            };
        }

        /// <summary>
        /// Decimal steps of 1000 with two-place rounding: 999 gives "999 bytes", 1500 gives "1.5
        /// kb" and 2345678 gives "2.35 mb". Math.Round rounds exact midpoints to even by default.
        /// </summary>
        static string GetDetail(double sizeBytes)
        {
            if (sizeBytes < 1000)
                return $"{sizeBytes} bytes";
            if (sizeBytes < 1000000)
                return $"{Math.Round((sizeBytes / 1000d), 2)} kb";
            if (sizeBytes < 1000000000)
                return $"{Math.Round((sizeBytes / 1000000d), 2)} mb";

            return $"{Math.Round((sizeBytes / 1000000000d), 2)} gb";
        }

        /// <summary>
        /// Only image files show the remote URL; every other type gets the generic icon file name,
        /// even when a thumbnail exists.
        /// </summary>
        static string GetImageURl(FileContentType.FileType type, string remoteUrl)
        {
            if (type == FileContentType.FileType.Image)
                return remoteUrl;
            return GEN_FILE_ICO;
        }

    }
}
