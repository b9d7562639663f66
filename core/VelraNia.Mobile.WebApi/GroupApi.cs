using System;
using System.Globalization;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi
{
    public class GroupApi : IGroupApi
    {
        private const string V2_ROUTE = "api/mobile/v2/group";
        private readonly IWebApi _api;

        #region Constructors

        public GroupApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        public Task<ResponsePackage<SyncPackage<GroupModel>>> GetSyncPackageAsync(DateTime lastSyncDate)
        {
            var sLastSync = Uri.EscapeDataString(lastSyncDate.ToString(CultureInfo.InvariantCulture));
            // Get wraps the call, so network or status failures come back as a Failure package
            // instead of an exception.
            return _api.Get<SyncPackage<GroupModel>>($"{V2_ROUTE}/syncpackage?LastSync={sLastSync}");
        }
    }
}
