/*
 * Declares lookups of Azure block blob references by name, plus a thumbnail blob tied to an
 * original blob.
 */
using Microsoft.WindowsAzure.Storage.Blob;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Storage
{
    public interface IBlobService
    {
        Task<CloudBlockBlob> GetBlockBlobAsync(string blobName);
        Task<CloudBlockBlob> GetThumbnailBlockBlobAsync(CloudBlockBlob originalBlob);
        CloudBlockBlob GetBlockBlob(string blobName);
    }
}
