/*
 * Declares blob storage operations: uploading bytes or an attachment source, downloading blobs or
 * remote files, deleting one or many blobs, and producing SAS strings.
 */
using Microsoft.WindowsAzure.Storage.Blob;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Storage
{
    public interface IStorageManager
    {
        Task DeleteFileAsync(string blobName);
        Task DeleteFilesAsync(List<string> blobNameList);
        Task<CloudBlockBlob> DownloadBlobAsync(string blobName);
        CloudBlockBlob GetBlockBlob(string blobName);
        Task<MemoryStream> DownloadFileAsync(string remoteUrl);
        string GetBlobSAS(string blobName, string fileName = null);
        byte[] GetBytesFromStream(Stream source);
        Task<CloudBlockBlob> UploadBlobAsync(byte[] blobBytes, string blobName, string contentType);
        /// <summary>
        /// This overload returns an attachment creation result rather than the blob, the same
        /// result type IStorageDataAccess produces.
        /// </summary>
        Task<AttachmentCreationResult> UploadBlobAsync(AttachmentSource source);
    }
}
