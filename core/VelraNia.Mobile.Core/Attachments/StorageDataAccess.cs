using System.Threading.Tasks;
using VelraNia.Mobile.Storage;
using VelraNia.Mobile.WebApi;

namespace VelraNia.Mobile.Core.Attachments
{
    /// <summary>
    /// Creates an attachment's record on the server, which names the blob its file is uploaded to.
    /// </summary>
    public class StorageDataAccess : IStorageDataAccess
    {
        private readonly IStorageApi _storageApi;

        public StorageDataAccess(IStorageApi storageApi)
        {
            _storageApi = storageApi;
        }

        /// <summary>
        /// Returns null, not an exception, when the server gives no record, so callers must check
        /// for null.
        /// </summary>
        public async Task<AttachmentCreationResult> CreateAttachmentRecordAsync(AttachmentSource source)
        {
            // The length sent is the byte length of the file content.
            var model = await _storageApi.CreateAttachmentRecordAsync(source.FileName, source.File.Length);
            if (model == null)
                return null;

            return new AttachmentCreationResult
            {
                AttachmentId = model.AttachmentId,
                BlobName = model.BlobName,
                BlobUrl = model.BlobUrl,
                ThumbnailUrl = model.ThumbnailUrl,
                DateCreated = model.DateCreated
            };
        }
    }
}
