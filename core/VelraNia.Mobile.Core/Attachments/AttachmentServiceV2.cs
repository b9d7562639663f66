/*
 * Uploads files the user has selected and turns each upload result into an attachment record. Each
 * file is copied into a local folder if it is an image, then checked against a size limit, the
 * supported content types and its file signature before it goes to the storage manager. Any
 * failure stops the whole batch, is reported and is rethrown; GetExceptionMessage turns those
 * exceptions back into the same localized messages. The UploadInProgress flag and the
 * UploadComplete stream let callers follow a batch. The service also finds, deletes and opens
 * stored attachments, and refreshes blob URLs that have expired.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Storage;
using VelraNia.Mobile.WebApi;
using Environment = System.Environment;
using AttachmentExceptions = VelraNia.Mobile.Services.Attachments.AttachmentExceptions;

namespace VelraNia.Mobile.Core.Attachments
{
    public class AttachmentServiceV2 : IAttachmentServiceV2
    {
        private readonly IDataAccess<Domain.Attachment> _attachmentDataAccess;
        private readonly IDataAccess<ClockEventAttachment> _clockEventAttachmentDataAccess;
        private readonly IStorageUtils _storageUtils;
        private readonly IFileSelector _fileSelector;
        private readonly IStorageManager _storageManager;
        private readonly INetworkMonitor _networkMonitor;
        private readonly IReportingService _reportingService;
        private readonly IStorageApi _storageApi;
        private readonly IDomainMapper<Domain.Attachment, AttachmentCreationResult> _attachmentDomainMapper;
        private readonly ILocalizedStrings _localizedStrings;
        /// <summary>
        /// 25 × 1024 × 1024 = 26214400; a file of 26214401 bytes is rejected, and one of exactly
        /// 26214400 passes.
        /// </summary>
        private const int MAX_SIZE_BYTES = 26214400; // 25MB

        /// <summary>
        /// Exposing the subject only as IObservable keeps subscribers from pushing values
        /// themselves.
        /// </summary>
        public IObservable<object> UploadComplete => _uploadComplete;

        /// <summary>
        /// Set true when a batch starts and cleared on every exit from the batch loop, whether it
        /// succeeds or fails.
        /// </summary>
        public bool UploadInProgress { get; private set; }

        private readonly Subject<object> _uploadComplete = new Subject<object>();

        public AttachmentServiceV2(
            IDataAccess<Domain.Attachment> attachmentDataAccess,
            IDataAccess<ClockEventAttachment> clockEventAttachmentDataAccess,
            IStorageUtils storageUtils,
            IFileSelector fileSelector,
            IStorageManager storageManager,
            INetworkMonitor networkMonitor,
            IReportingService reportingService,
            IStorageApi storageApi,
            IDomainMapper<Domain.Attachment, AttachmentCreationResult> domainMapperAttachmentCreationResult,
            ILocalizedStrings localizedStrings)
        {
            _attachmentDataAccess = attachmentDataAccess;
            _clockEventAttachmentDataAccess = clockEventAttachmentDataAccess;
            _storageUtils = storageUtils;
            _fileSelector = fileSelector;
            _storageManager = storageManager;
            _networkMonitor = networkMonitor;
            _reportingService = reportingService;
            _storageApi = storageApi;
            _attachmentDomainMapper = domainMapperAttachmentCreationResult;
            _localizedStrings = localizedStrings;
        }

        /// <summary>
        /// The first file that fails aborts the whole call, and attachments built for earlier files
        /// in the batch are not returned.
        /// </summary>
        public async Task<IEnumerable<Domain.Attachment>> CreateAttachments(IEnumerable<FileSelectionResult> selectedFiles)
        {
            // This check happens before the flag is set and outside the try, so a
            // NoNetworkException is neither reported nor changes UploadInProgress.
            if (!_networkMonitor.CurrentStatus.HasConnection)
            {
                throw new NoNetworkException("Network not found");
            }

            UploadInProgress = true;

            var attachmentsCreated = new List<Domain.Attachment>();

            try
            {
                foreach (var fileSelection in selectedFiles)
                {
                    var fileType = ContentTypes.Get(fileSelection.FileName);
                    AttachmentSource attachmentSource;

                    if (fileType.Type == FileContentType.FileType.Image)
                    {
                        // Images are copied into a VelraNia folder under the documents directory.
                        var directoryInfo = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/VelraNia"));
                        var filePath = Path.Combine(directoryInfo.FullName, fileSelection.FileName);

                        // The folder must exist before the FileStream below can create a file in
                        // it.
                        if (!directoryInfo.Exists)
                        {
                            directoryInfo.Create();
                        }

                        // When the selection already points at the target path, nothing is copied
                        // and the existing file is used.
                        if (filePath != fileSelection.Path)
                        {

                            if (new FileInfo(filePath).Exists)
                            {
                                // On a name clash the copy is given a name built from the UTC time
                                // to the second (14 digits) and always a .jpg extension, whatever
                                // the original extension was.
                                var fileName = $"CSIMG_{DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)}.jpg";
                                filePath = Path.Combine(directoryInfo.FullName, fileName);
                            }

                            // CreateNew throws an IOException if the file already exists; that
                            // exception goes to the general catch below.
                            using (var copyToStream = new FileStream(filePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None))
                            {
                                // Rewinding ensures the whole stream is copied even if it was read
                                // before; this needs a seekable stream.
                                fileSelection.Source.Position = 0;
                                await fileSelection.Source.CopyToAsync(copyToStream);
                            }
                        }

                        attachmentSource = AttachmentSource.ImageFromPath(filePath, fileType, _storageUtils);
                    }
                    else
                    {
                        // Files that are not images are wrapped straight from the selected stream,
                        // without a local copy.
                        attachmentSource = AttachmentSource.FromStream(fileSelection.Source, fileSelection.FileName, _storageUtils);
                    }

                    // check for file size constraints
                    if (attachmentSource.File.Length > MAX_SIZE_BYTES)
                    {
                        // The exception carries the attachment source, but it is caught by the
                        // general handler below, which reports it without a context.
                        throw new AttachmentExceptions.FileSizeExceededException(
                            _localizedStrings.GetStringFromResource("FileIsBiggerThanTheSizeLimitOf25MB"),
                            attachmentSource);
                    }

                    // check for supported content type
                    if (!ContentTypes.IsSupported(fileSelection.FileName))
                    {
                        throw new NotSupportedException(_localizedStrings.GetStringFromResource("FileTypeNotSupported"));
                    }

                    // check for valid signatures
                    var contentType = ContentTypes.Get(fileSelection.FileName);
                    // The signature is checked against the file content, not just the extension;
                    // on failure the expected hex signatures go with the exception.
                    if (!contentType.VerifySignature(attachmentSource.File))
                    {
                        var fileSignatures = contentType.GetHexSignatures();

                        throw new FileCorruptedException(
                            _localizedStrings.GetStringFromResource("FileIsCorruptedSignatureVerificationFailed"),
                            attachmentSource,
                            fileSignatures);
                    }

                    // call the storage manager to upload the file
                    var result = await _storageManager.UploadBlobAsync(attachmentSource);
                    // A null result counts as an interrupted upload, not as an empty success.
                    if (result == null)
                    {
                        throw new FileUploadInterruptedException(
                            _localizedStrings.GetStringFromResource("SorryThereWasAnErrorWhileUploadingTheAttachment"),
                            attachmentSource);
                    }

                    // map the upload result to an attachment object
                    var attachment = _attachmentDomainMapper.MapToEntity(result);
                    // Mapped fields are overwritten with local values; LocalPath keeps the
                    // original selection path, not the path of any copy made above.
                    attachment.FileName = attachmentSource.FileName;
                    attachment.SizeBytes = attachmentSource.File.Length;
                    attachment.LocalPath = fileSelection.Path;
                    attachment.Type = contentType.Type;

                    attachmentsCreated.Add(attachment);
                }
            }
            catch (FileCorruptedException ex)
            {
                UploadInProgress = false;
                _reportingService.HandledException(ex, ex.Context);
                throw;
            }
            catch (FileUploadInterruptedException ex)
            {
                UploadInProgress = false;
                _reportingService.HandledException(ex, ex.Context);
                throw;
            }
            catch (Exception ex)
            {
                UploadInProgress = false;
                _reportingService.HandledException(ex);
                throw;
            }

            // Only reached when every file succeeded; an empty selection still clears the flag and
            // publishes a completion.
            UploadInProgress = false;
            _uploadComplete.OnNext(this);
            return attachmentsCreated;
        }

        /// <summary>
        /// Uses the same resource keys as the throws above; any other type, such as
        /// NoNetworkException, gets the generic creation-error message.
        /// </summary>
        public string GetExceptionMessage(Exception ex)
        {
            switch (ex)
            {
                case AttachmentExceptions.FileSizeExceededException _:
                    return _localizedStrings.GetStringFromResource("FileIsBiggerThanTheSizeLimitOf25MB");
                case NotSupportedException _:
                    return _localizedStrings.GetStringFromResource("FileTypeNotSupported");
                case FileCorruptedException _:
                    return _localizedStrings.GetStringFromResource("FileIsCorruptedSignatureVerificationFailed");
                case FileUploadInterruptedException _:
                    return _localizedStrings.GetStringFromResource("SorryThereWasAnErrorWhileUploadingTheAttachment");
                default:
                    return _localizedStrings.GetStringFromResource("SorryThereWasAnErrorWhenCreatingTheAttachment");
            }
        }

        /// <summary>
        /// Returns true only when a stored record with the same AttachmentId was found and deleted;
        /// a null input or no match returns false, and errors are reported and return false.
        /// </summary>
        public bool DeletedAttachment(Domain.Attachment attachment)
        {
            try
            {
                if (attachment != null)
                {
                    var mobileAttachment = _attachmentDataAccess.Find(_ => _.AttachmentId == attachment.AttachmentId);
                    if (mobileAttachment != null)
                    {
                        _attachmentDataAccess.Delete(mobileAttachment);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                return false;
            }

            return false;
        }

        public void OpenAttachment(string fileName, string blobUrl, string localPath)
        {
            try
            {
                // Name, remote URL and local path go to the file selector together; failures are
                // reported and rethrown.
                var fileSource = new FileSource(fileName, blobUrl, localPath);
                _fileSelector.OpenFile(fileSource);
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                throw;
            }
        }

        public IEnumerable<Domain.Attachment> GetAttachments(int localClockEventId)
        {
            try
            {
                // Attachments are reached through the clock-event link records for the given local
                // clock event id.
                var clockEventAttachments = _clockEventAttachmentDataAccess.Get(x => x.LocalClockEventId == localClockEventId);

                // Select is deferred, so the links are mapped only when the caller enumerates the
                // result.
                return clockEventAttachments.Select(x => x.Attachment);
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                throw;
            }
        }

        public async Task<bool> RefreshBlobUrl()
        {
            // Task.Run moves the local query and the update off the caller's thread.
            return await Task.Run(async () =>
            {
                if (!_networkMonitor.CurrentStatus.HasConnection)
                {
                    // False means only that there was no connection; every other path returns
                    // true, even when nothing was refreshed.
                    return false;
                }

                // Capturing the time once makes every expiry comparison use the same instant.
                var now = DateTime.UtcNow;
                var attachmentDictionary = _attachmentDataAccess
                    .Get(_ => _.DateBlobUrlExpire < now)
                    .ToSafeDictionaryFirstOrDefault(a => a.AttachmentId);

                if (!attachmentDictionary.IsNullOrEmpty())
                {
                    // Only the ids of expired records are sent; the server's answers are matched
                    // back by id.
                    List<Guid> attachmentIds = attachmentDictionary.Select(a => a.Key).ToList();
                    var result = await _storageApi.RefreshBlobUrl(attachmentIds);

                    if (!result.IsNullOrEmpty())
                    {
                        var attachmentsForUpdate = new List<Domain.Attachment>();
                        foreach (var attachmentModel in result)
                        {
                            // Results whose id is not among the local expired records are ignored.
                            if(attachmentDictionary.TryGetValue(attachmentModel.AttachmentId, out var attachment))
                            {
                                attachment.BlobUrl = attachmentModel.BlobUrl;
                                attachment.DateBlobUrlExpire = attachmentModel.DateExpire;
                                attachment.ThumbnailUrl = attachmentModel.ThumbnailBlobUrl;

                                attachmentsForUpdate.Add(attachment);
                            }
                        }

                        if (!attachmentsForUpdate.IsNullOrEmpty())
                        {
                            // All refreshed records are saved in a single call, and only if at
                            // least one matched.
                            _attachmentDataAccess.UpdateAll(attachmentsForUpdate);
                        }
                    }
                }

                return true;
            });
        }
    }
}
