/*
 * Declares storage calls: create an attachment record, refresh blob URLs, read storage info and
 * fetch an item by route.
 */
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    public interface IStorageApi
    {
        Task<AttachmentModel> CreateAttachmentRecordAsync(string fileName, int sizeBytes);
        Task<IEnumerable<AttachmentRefreshModel>> RefreshBlobUrl(IEnumerable<Guid> attachmentIdList);

        Task<CloudStorageInfoModel> GetStorageInfo(DateTime lastSASRetrieval, bool force = false);

        /// <summary>
        /// Returns raw bytes rather than a parsed model.
        /// </summary>
        Task<byte[]> GetStorageItem(string route);
    }
}
