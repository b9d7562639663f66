using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi
{
    public class VersionApi : IVersionApi
    {
        private const string V2_ROUTE = "api/mobile/v2/version";
        private readonly IWebApi _api;

        #region Constructors

        public VersionApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        public Task<IDictionary<string, AppVersion>> GetAppVersionInfo()
        {
            // The server's dictionary is returned as is; the keys are whatever strings it sends.
            return _api.GetAsync<IDictionary<string, AppVersion>>($"{V2_ROUTE}/get");
        }
    }
}
