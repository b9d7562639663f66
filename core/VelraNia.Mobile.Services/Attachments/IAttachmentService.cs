using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.FileResolution;

namespace VelraNia.Mobile.Services.Attachments
{
    /// <summary>
    /// Results arrive through the created, error and deleted events rather than as return values.
    /// </summary>
    public interface IAttachmentService
    {
        event EventHandler<AttachmentCreatedEventArgs> OnAttachmentsCreated;
        event EventHandler<AttachmentErrorEventArgs> OnAttachmentError;
        event EventHandler<AttachmentDeletedEventArgs> OnAttachmentDeleted;

        Task CreateAttachments(IEnumerable<FileSelectionResult> selectedFiles);
        void OpenAttachment(string fileName, string blobUrl, string localPath);
        void DeletedAttachment(Domain.Attachment att);
    }
}
