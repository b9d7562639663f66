using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi
{
    public class RegistrationApi : IRegistrationApi
    {
        /// <summary>
        /// Every call below is relative to this route; test calls append "/test/...".
        /// </summary>
        private const string V2_ROUTE = "api/mobile/v2/registration";
        private readonly IWebApi _api;

        #region Constructors

        public RegistrationApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        public async Task<HttpStatusCode> UpdateDeviceInstallationAsync(DeviceInstallationModel deviceModel)
        {
            // Only the status code is returned; any response body is dropped.
            return (await _api.PutAsync($"{V2_ROUTE}/installation", deviceModel)).StatusCode;
        }

        public async Task<HttpStatusCode> DeleteDeviceInstallationAsync(string id)
        {
            // The id is escaped because it sits in the path, where a "/" would otherwise split the
            // segment.
            return (await _api.DeleteAsync($"{V2_ROUTE}/installation/{Uri.EscapeDataString(id)}")).StatusCode;
        }

        public Task<DateTime> GetServerUtcTimeAsync()
        {
            // No request is made; this is the device clock in UTC.
            return Task.FromResult(DateTime.UtcNow);
        }

        public Task<IEnumerable<DeviceInstallationModel>> GetDevicesForEmployee()
        {
            return _api.GetAsync<IEnumerable<DeviceInstallationModel>>($"{V2_ROUTE}/devices/employee");
        }

        public Task<IEnumerable<DeviceInstallationModel>> GetDevicesForCompany()
        {
            return _api.GetAsync<IEnumerable<DeviceInstallationModel>>($"{V2_ROUTE}/devices/company");
        }

        #region Test notifications

        public Task<HttpStatusCode> SendTestNotification(int employeeId) => SendTest($"notification/{employeeId}");

        public Task<HttpStatusCode> SendTestSync(int companyId) => SendTest($"sync/{companyId}");

        public Task<HttpStatusCode> SendTestClockEventUpdateAsync(int employeeId, int clockEventId) => SendTest($"clockevent/{employeeId}/{clockEventId}");

        public Task<HttpStatusCode> SendTestCompanyClockEventAsync(int companyId, int employeeId) => SendTest($"companyclockevent/{companyId}/{employeeId}");

        public Task<HttpStatusCode> SendTestNewNotificationsAsync(int employeeId, int commentId, int parentJobId) => SendTest($"newnotifications/{employeeId}/{commentId}/{parentJobId}");

        public Task<HttpStatusCode> SendTestCommentMutatedAsync(int employeeId, int parentJobId) => SendTest($"commentmutated/{employeeId}/{parentJobId}");

        public Task<HttpStatusCode> SendTestMobileAppSyncAsync(int employeeId, int jobId) => SendTest($"mobileappsync/{employeeId}/{jobId}");

        public Task<HttpStatusCode> SendTestLogoutAsync(int employeeId) => SendTest($"logout/{employeeId}");

        /// <summary>
        /// All test sends POST with no body and report only the status code. The ids are ints, so
        /// these routes need no escaping.
        /// </summary>
        private async Task<HttpStatusCode> SendTest(string route)
        {
            return (await _api.PostAsync($"{V2_ROUTE}/test/{route}", null)).StatusCode;
        }

        #endregion
    }
}
