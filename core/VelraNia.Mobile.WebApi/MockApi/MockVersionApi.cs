/*
 * Supplies version information without a server. MockVersionApi returns, as a completed task, a
 * dictionary keyed by "Android" and "iOS", with each key mapped to AppVersion(0, 0). A new
 * dictionary is built on every call, so a caller's changes never reach later calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.WebApi;

namespace VelraNia.Mobile.WebApi.MockApi
{
    public static class MockDataForVersionApi
    {
        #region Methods

        public static IDictionary<string, AppVersion> AppVersionInfo()
        {
            return new Dictionary<string, AppVersion> { {"Android", new AppVersion(0,0) }, { "iOS", new AppVersion(0, 0) } };
        }
        #endregion

    }

    public class MockVersionApi : IVersionApi
    {

        #region Version API methods
        public Task<IDictionary<string, AppVersion>> GetAppVersionInfo()
        {
            return Task.FromResult(MockDataForVersionApi.AppVersionInfo());
        }

        #endregion
    }
}
