/*
 * Validates picked files, uploads them to blob storage and reports results through events rather
 * than return values. CreateAttachments checks connectivity, then checks each file's size,
 * supported content type and signature before uploading it, collecting the uploaded attachments
 * into a single created event. Every caught exception is converted into an error event with the
 * ExceptionCaught code. ReplaceAttachment is the only method that writes to the local attachment
 * store.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Storage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.FileResolution;

namespace VelraNia.Mobile.Core.Attachments
{
    [Obsolete("Use AttachmentServiceV2 instead")]
    public class AttachmentService : IAttachmentService
    {
        /// <summary>
        /// Per-file limit of 25,000,000 bytes, compared with the file length.
        /// </summary>
        private const int MAX_SIZE_BYTES = 25000000;
        private readonly IDataAccess<Domain.Attachment> _da;
        private readonly IStorageUtils _storageUtils;
        private readonly IFileSelector _fileSelector;
        private readonly StorageManager _storageManager;
        private readonly INetworkMonitor _networkMonitor;

        public event EventHandler<AttachmentCreatedEventArgs> OnAttachmentsCreated;
        public event EventHandler<AttachmentErrorEventArgs> OnAttachmentError;
        public event EventHandler<AttachmentDeletedEventArgs> OnAttachmentDeleted;


        public AttachmentService(IDataAccess<Domain.Attachment> da,
                                 IStorageUtils storageUtils,
                                 IFileSelector fileSelector,
                                 StorageManager storageManager,
                                 INetworkMonitor networkMonitor)
        {
            _da = da;
            _storageUtils = storageUtils;
            _fileSelector = fileSelector;
            _storageManager = storageManager;
            _networkMonitor = networkMonitor;
        }

        /// <summary>
        /// Uploads happen one at a time and in order. A failed check stops the loop, but files
        /// already uploaded are still reported. For example, with three files where the second is
        /// too large, the first is uploaded, a SizeToLarge error is raised, and the created event
        /// carries one attachment.
        /// </summary>
        public async Task CreateAttachments(IEnumerable<FileSelectionResult> selectedFiles)
        {
           
            try
            {
                // Nothing is read or uploaded when offline. Only the error is raised, and no
                // created event follows.
                if (!_networkMonitor.CurrentStatus.HasConnection)
                {
                    OnAttachmentError?.Invoke(this, new AttachmentErrorEventArgs(ErrorCodes.NoNetworkAvailable));
                    return;
                }

                List<Domain.Attachment> attachmentsCreated = new List<Domain.Attachment>();
                foreach (var fileSelection in selectedFiles)
                {
                    var source = AttachmentSource.FromStream(fileSelection.Source, fileSelection.FileName, _storageUtils);
                    // The checks run from cheapest to most specific: size, then extension support,
                    // then content signature. This ensures a file is uploaded only after all three
                    // pass.
                    if (source.File.Length > MAX_SIZE_BYTES)
                    {
                        OnAttachmentError?.Invoke(this, new AttachmentErrorEventArgs(ErrorCodes.SizeToLarge));
                        break;
                    }

                    if (!ContentTypes.IsSupported(fileSelection.FileName))
                    {
                        OnAttachmentError?.Invoke(this, new AttachmentErrorEventArgs(ErrorCodes.UnsupportedContentType));
                        break;
                    }

                    var contentType = ContentTypes.Get(fileSelection.FileName);
                    if (!contentType.VerifySignature(source.File))
                    {
                        OnAttachmentError?.Invoke(this, new AttachmentErrorEventArgs(ErrorCodes.CorruptedFile));
                        break;
                    }

                    var resp = await _storageManager.UploadBlobAsync(source);
                    var att = new Domain.Attachment
                    {
                        BlobUrl = resp.BlobUrl,
                        BlobName = resp.BlobName,
                        FileName = source.FileName,
                        DateCreated = resp.DateCreated,
                        SizeBytes = source.File.Length,
                        AttachmentId = resp.AttachmentId,
                        ThumbnailUrl = resp.ThumbnailUrl,
                        LocalPath = fileSelection.Path,
                        Type = contentType.Type,
                    };
                    attachmentsCreated.Add(att);
                }

                // Raised even with an empty list, for example when no files were selected or the
                // first file failed a check.
                OnAttachmentsCreated?.Invoke(this, new AttachmentCreatedEventArgs(attachmentsCreated));
            }
            catch (Exception e)
            {
                OnException(e);
            }
        }

        /// <summary>
        /// Any failure while building the source or opening the file is reported as an error event
        /// instead of being thrown.
        /// </summary>
        public void OpenAttachment(string fileName, string blobUrl, string localPath)
        {
            try
            {
                var fs = new FileSource(fileName, blobUrl, localPath);
                _fileSelector.OpenFile(fs);
            }
            catch (Exception e)
            {
                OnException(e);
            }
        }
        
        /// <summary>
        /// Only raises the deleted event, on a thread-pool thread. Handlers therefore run off the
        /// calling thread, and the store is not changed here.
        /// </summary>
        public void DeletedAttachment(Domain.Attachment att)
        {
            Task.Run(() =>
            {
                try
                {
                    OnAttachmentDeleted?.Invoke(this, new AttachmentDeletedEventArgs(att.AttachmentId));
                }
                catch (Exception e)
                {
                    OnException(e);
                }
            });
        }

        /// <summary>
        /// Either argument may be null. An equal pair is a no-op. Otherwise the old attachment is
        /// deleted, and the new one is inserted only if no stored attachment shares its
        /// AttachmentId, so it never creates a duplicate.
        /// </summary>
        public void ReplaceAttachment(Domain.Attachment oldA, Domain.Attachment newA)
        {
            if (oldA != null)
            {
                if (oldA.Equals(newA))
                    return;

                _da.Delete(oldA);
            }

            if (newA != null)
            {
                var cur = _da.Find(x => x.AttachmentId == newA.AttachmentId);
                if (cur == null)
                {
                    _da.Insert(newA);
                }
            }
        }

        private void OnException(Exception e)
        {
            OnAttachmentError?.Invoke(this, new AttachmentErrorEventArgs(ErrorCodes.ExceptionCaught, e));
        }

        /// <summary>
        /// Codes carried by AttachmentErrorEventArgs so that subscribers can tell failure causes
        /// apart.
        /// </summary>
        public class ErrorCodes
        {
            public const int ExceptionCaught = 1000;
            public const int SizeToLarge = 1001;
            public const int NoNetworkAvailable = 1002;
            public const int UnsupportedContentType = 1003;
            public const int CorruptedFile = 1004;
        }

    }
}
