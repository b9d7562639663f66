using System;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Services.Attachments.AttachmentExceptions
{
    public class FileSizeExceededException : Exception
    {
        /// <summary>
        /// Carries the source that the size error refers to.
        /// </summary>
        public FileSizeExceededException(string message, AttachmentSource attachmentSource) : base(message)
        {
            AttachmentSource = attachmentSource;
        }

        public AttachmentSource AttachmentSource { get; }
    }
}
