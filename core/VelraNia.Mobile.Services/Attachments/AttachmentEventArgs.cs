using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Services.Attachments
{
    /// <summary>
    /// The sequence is stored as given, so a lazy one is enumerated again on each read.
    /// </summary>
    public class AttachmentCreatedEventArgs : EventArgs
    {
        public AttachmentCreatedEventArgs(IEnumerable<Domain.Attachment> attachments)
        {
            Attachments = attachments;
        }

        public IEnumerable<Domain.Attachment> Attachments { get; }
    }

    public class AttachmentDeletedEventArgs : EventArgs
    {
        public AttachmentDeletedEventArgs(Guid attachmentId)
        {
            AttachmentId = attachmentId;
        }

        public Guid AttachmentId { get; }
    }

    public class AttachmentErrorEventArgs : EventArgs
    {
        /// <summary>
        /// The exception is optional, so an error may be reported by ErrorCode alone.
        /// </summary>
        public AttachmentErrorEventArgs(int errorCode, Exception exception = null)
        {
            ErrorCode = errorCode;
            Exception = exception;
        }

        public int ErrorCode { get; }

        public Exception Exception { get; }
    }
}
