using System;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Storage;
using VelraNia.Mobile.WebApi;

namespace VelraNia.Mobile.Core.Attachments
{
    /// <summary>
    /// The blobs of the company's storage container, reached with the shared access token that the server gives.
    /// </summary>
    public class BlobService : IBlobService
    {
        private readonly IStorageApi _storageApi;
        private CloudStorageInfoModel _storageInfo;

        public BlobService(IStorageApi storageApi)
        {
            _storageApi = storageApi;
        }

        public async Task<CloudBlockBlob> GetBlockBlobAsync(string blobName)
        {
            // Passes the retrieval date of the cached info, or DateTime.MinValue before the first
            // call. A null reply keeps the cached info instead of clearing it.
            _storageInfo = await _storageApi.GetStorageInfo(_storageInfo?.RetrivalDate ?? DateTime.MinValue) ?? _storageInfo;
            return GetBlockBlob(blobName);
        }

        public Task<CloudBlockBlob> GetThumbnailBlockBlobAsync(CloudBlockBlob originalBlob)
        {
            return GetBlockBlobAsync(StorageManager.CreateThumbnailName(originalBlob.Name));
        }

        /// <summary>
        /// Builds the blob reference from cached storage info without contacting the server.
        /// </summary>
        public CloudBlockBlob GetBlockBlob(string blobName)
        {
            // Throws until GetBlockBlobAsync has fetched storage info at least once.
            if (_storageInfo == null)
                throw new InvalidOperationException("The storage information has not been retrieved from the server yet.");

            // TrimEnd keeps an endpoint ending in '/' from producing a double slash before the
            // container name.
            var container = new CloudBlobContainer(new Uri($"{_storageInfo.Endpoint.TrimEnd('/')}/{_storageInfo.ContainerName}"), new StorageCredentials(_storageInfo.SASToken));
            return container.GetBlockBlobReference(blobName);
        }
    }
}
