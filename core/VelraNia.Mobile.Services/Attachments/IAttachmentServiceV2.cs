using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.FileResolution;

namespace VelraNia.Mobile.Services.Attachments
{
    /// <summary>
    /// Unlike IAttachmentService, results come back from the calls: the created attachments, a flag
    /// from delete, and UploadComplete for finished uploads.
    /// </summary>
    public interface IAttachmentServiceV2
    {
        IObservable<object> UploadComplete { get; }
        bool UploadInProgress { get; }

        Task<IEnumerable<Domain.Attachment>> CreateAttachments(IEnumerable<FileSelectionResult> selectedFiles);
        string GetExceptionMessage(Exception ex);
        bool DeletedAttachment(Domain.Attachment attachment);
        void OpenAttachment(string fileName, string blobUrl, string localPath);
        IEnumerable<Domain.Attachment> GetAttachments(int localClockEventId);
        Task<bool> RefreshBlobUrl();
    }
}
