/*
 * Uploads, downloads, deletes and shares attachment files held as Azure block blobs. An attachment
 * upload first asks the data access layer for a record. It then stores the main file under the
 * record's blob name and, for images, a thumbnail and an optional lightbox under derived "thumb_"
 * and "lightbox_" names. Blob references come from the blob service, and GetBlobSAS turns one into
 * a read-only URL.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace VelraNia.Mobile.Storage
{
    public class StorageManager : IStorageManager
    {
        private readonly IBlobService _blobService;
        private readonly IStorageDataAccess _storageDataAccess;

        public StorageManager(IBlobService blobService, IStorageDataAccess storageDataAccess)
        {
            _blobService = blobService ?? throw new ArgumentNullException(nameof(blobService));
            _storageDataAccess = storageDataAccess ?? throw new ArgumentNullException(nameof(storageDataAccess));
        }

        /// <summary>
        /// Reads from the current position up to Length cast to int; disposing the reader also
        /// disposes the source stream.
        /// </summary>
        public byte[] GetBytesFromStream(Stream source)
        {
            using (BinaryReader reader = new BinaryReader(source))
            {
                return reader.ReadBytes((int)source.Length);
            }
        }

        /// <summary>
        /// The content type is set before the upload so that the blob is stored with it.
        /// </summary>
        public async Task<CloudBlockBlob> UploadBlobAsync(byte[] blobBytes, string blobName, string contentType)
        {
            var blob = await _blobService.GetBlockBlobAsync(blobName);

            blob.Properties.ContentType = contentType;

            await blob.UploadFromByteArrayAsync(blobBytes, 0, blobBytes.Length);

            return blob;
        }

        /// <summary>
        /// The record is created before any upload, and a null record returns null with nothing
        /// uploaded. Uploads run one after another, so a failure leaves the record and any earlier
        /// blobs in place.
        /// </summary>
        public async Task<AttachmentCreationResult> UploadBlobAsync(AttachmentSource source)
        {
            AttachmentCreationResult creationResult = await _storageDataAccess.CreateAttachmentRecordAsync(source);
            if (creationResult == null)
            {
                return null;
            }

            await UploadBlobAsync(source.File, creationResult.BlobName, source.FileType.ContentType);

            if (source is ImageAttachmentSource imageSource)
            {
                // The thumbnail and the lightbox are both uploaded with the JPEG content type
                // whatever the source format, matching the ".jpg" suffix of their names.
                if (imageSource.FileType.IsThumbnailable)
                {
                    var thumbnailName = CreateThumbnailName(creationResult.BlobName);
                    await UploadBlobAsync(imageSource.Thumbnail, thumbnailName, ContentTypes.JPEG.ContentType);
                }

                // A null or empty lightbox is skipped; FromStream without a lightbox passes an
                // empty array.
                if (imageSource.Lightbox != null && imageSource.Lightbox.Length != 0)
                {
                    var lightboxName = CreateLightboxName(creationResult.BlobName);
                    await UploadBlobAsync(imageSource.Lightbox, lightboxName, ContentTypes.JPEG.ContentType);
                }

            }

            return creationResult;
        }

        /// <summary>
        /// The blob is built from the URL alone with no credentials, so access must come from the
        /// URL itself, such as one made by GetBlobSAS. The returned stream is left positioned at
        /// its end.
        /// </summary>
        public async Task<MemoryStream> DownloadFileAsync(string remoteUrl)
        {
            var blob = new CloudBlockBlob(new Uri(remoteUrl));
            var stream = new MemoryStream();

            await blob.DownloadToStreamAsync(stream);
            return stream;
        }

        public async Task<CloudBlockBlob> DownloadBlobAsync(string blobName)
        {
            return await _blobService.GetBlockBlobAsync(blobName);
        }

        public CloudBlockBlob GetBlockBlob(string blobName)
        {
            return _blobService.GetBlockBlob(blobName);
        }

        public async Task DeleteFileAsync(string blobName)
        {
            CloudBlockBlob fileToDelete = await _blobService.GetBlockBlobAsync(blobName);

            await fileToDelete.DeleteIfExistsAsync();
        }

        /// <summary>
        /// Deletes one blob at a time; a missing blob is not an error, but any exception stops the
        /// remaining deletions.
        /// </summary>
        public async Task DeleteFilesAsync(List<string> blobNameList)
        {
            foreach (var fileName in blobNameList)
            {
                CloudBlockBlob fileToDelete = await _blobService.GetBlockBlobAsync(fileName);
                await fileToDelete.DeleteIfExistsAsync();
            }
        }

        public string GetBlobSAS(string blobName, string fileName = null)
        {

            CloudBlockBlob sharedBlob = _blobService.GetBlockBlob(blobName);

            // The start is set five minutes back so that a server whose clock runs slightly behind
            // still accepts the token; the signature grants read access only.
            var blobPolicy = new SharedAccessBlobPolicy()
            {
                SharedAccessStartTime = DateTime.UtcNow.AddMinutes(-5),
                SharedAccessExpiryTime = DateTime.UtcNow.AddDays(7), // Now all shared access signatures have a maximum lifetime of 7 days.
                Permissions = SharedAccessBlobPermissions.Read
            };


            if (fileName == null)
            {
                return (sharedBlob?.Uri + sharedBlob.GetSharedAccessSignature(blobPolicy));
            }
            else
            {
                // Adds a Content-Disposition header to the signature so that a download through
                // this URL is offered as a file with this name; "my file.pdf" is encoded as
                // "my%20file.pdf".
                var headers = new SharedAccessBlobHeaders
                {
                    ContentDisposition = "attachment;filename=\"" + HttpUtility.UrlPathEncode(fileName) + "\""
                };

                return (sharedBlob?.Uri + sharedBlob.GetSharedAccessSignature(blobPolicy, headers));
            }
        }

        /// <summary>
        /// Drops the last extension and wraps the rest in the prefix and suffix: "photo.png"
        /// becomes "thumb_photo.jpg" and "a.b.png" becomes "thumb_a.b.jpg". A name without a dot is
        /// kept whole, so "scan" gives "thumb_scan.jpg".
        /// </summary>
        private static string CreateImageFileName(string originalFileName, string prefixFileName, string suffixFileName)
        {
            var fileComponents = originalFileName.Split('.');

            if (fileComponents.Length == 1)
            {
                return prefixFileName + originalFileName + suffixFileName;
            }

            // split file extension var 
            var extension = fileComponents.Last();
            var tempFileName = fileComponents
                .Where(x => x != extension)
                .Aggregate((a, b) => a + '.' + b);

            return prefixFileName + tempFileName + suffixFileName;
        }

        public static string CreateThumbnailName(string originalFileName)
        {
            return CreateImageFileName(originalFileName, "thumb_", ".jpg");
        }

        public static string CreateLightboxName(string originalFileName)
        {
            return CreateImageFileName(originalFileName, "lightbox_", ".jpg");
        }
    }
}
