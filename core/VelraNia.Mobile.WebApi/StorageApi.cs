using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi
{
    public class StorageApi : IStorageApi
    {
        private const string V2_ROUTE = "api/mobile/v2/storage";
        private readonly IWebApi _api;

        #region Constructors

        public StorageApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        public Task<AttachmentModel> CreateAttachmentRecordAsync(string fileName, int sizeBytes)
        {
            // The body is an anonymous object; its member names FileName and SizeBytes are what
            // the server sees.
            return _api.PostAsync<AttachmentModel>($"{V2_ROUTE}/attachment", new { FileName = fileName, SizeBytes = sizeBytes });
        }

        public Task<IEnumerable<AttachmentRefreshModel>> RefreshBlobUrl(IEnumerable<Guid> attachmentIdList)
        {
            return _api.PostAsync<IEnumerable<AttachmentRefreshModel>>($"{V2_ROUTE}/refresh", attachmentIdList);
        }

        public Task<CloudStorageInfoModel> GetStorageInfo(DateTime lastSASRetrieval, bool force = false)
        {
            var sLastRetrieval = Uri.EscapeDataString(lastSASRetrieval.ToString(CultureInfo.InvariantCulture));
            // Force is sent as "True" or "False"; the date is invariant-formatted and escaped like
            // the other date queries.
            return _api.GetAsync<CloudStorageInfoModel>($"{V2_ROUTE}/info?LastSASRetrieval={sLastRetrieval}&Force={force}");
        }

        public Task<byte[]> GetStorageItem(string route)
        {
            // The route is passed through as given, with no storage prefix, so callers supply the
            // whole path.
            return _api.GetByteArrayAsync(route);
        }
    }
}
