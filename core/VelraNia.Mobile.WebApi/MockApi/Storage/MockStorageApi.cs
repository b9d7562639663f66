/*
 * Answers the storage API from MockDataForStorageApi and ignores every argument. The file name and
 * size, the retrieval time and force flag, and the route all have no effect on the result.
 */
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi.Storage
{
    public class MockStorageApi : IStorageApi
    {

        public Task<AttachmentModel> CreateAttachmentRecordAsync(string fileName, int sizeBytes)
        {
            return Task.FromResult(MockDataForStorageApi.GetAttachmentModel());
        }

        public Task<CloudStorageInfoModel> GetStorageInfo(DateTime lastSASRetrieval, bool force = false)
        {
            return Task.FromResult(MockDataForStorageApi.GetCloudStorageInfoModel());
        }

        public Task<byte[]> GetStorageItem(string route)
        {
            return Task.FromResult(MockDataForStorageApi.GetStorageItem());
        }

        /// <summary>
        /// Returns an empty sequence whatever ids are passed, so callers receive no refreshed
        /// entries.
        /// </summary>
        public Task<IEnumerable<AttachmentRefreshModel>> RefreshBlobUrl(IEnumerable<Guid> attachmentIdList)
        {
            return Task.FromResult(Enumerable.Empty<AttachmentRefreshModel>());
        }
    }
}
