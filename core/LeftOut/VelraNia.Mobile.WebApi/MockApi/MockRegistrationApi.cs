/*
 * Implements IRegistrationApi without keeping any state: every method ignores its arguments and
 * returns a fixed status code or device list from MockDataForRegistrationApi in an
 * already-completed task. Because nothing is stored, installing or deleting a device never changes
 * what the Get methods return.
 */
using System.Threading.Tasks;
using System.Net;
using System.Collections.Generic;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi.MockApi
{
    public class MockRegistrationApi : IRegistrationApi
    {
        public Task<HttpStatusCode> UpdateDeviceInstallationAsync(DeviceInstallationModel deviceModel) => Task.FromResult(MockDataForRegistrationApi.UpdateDeviceStatusCode);

        /// <summary>
        /// All the status codes used here are HttpStatusCode.OK, so each update, delete and test
        /// send reports success.
        /// </summary>
        public Task<HttpStatusCode> DeleteDeviceInstallationAsync(string id) => Task.FromResult(MockDataForRegistrationApi.DeleteDeviceStatusCode);

        /// <summary>
        /// Each call builds a fresh three-device list, so results from separate calls share no
        /// objects.
        /// </summary>
        public Task<IEnumerable<DeviceInstallationModel>> GetDevicesForEmployee() => Task.FromResult(MockDataForRegistrationApi.GetDevicesForEmployee());

        public Task<IEnumerable<DeviceInstallationModel>> GetDevicesForCompany() => Task.FromResult(MockDataForRegistrationApi.GetDevicesForCompany());

        /// <summary>
        /// The test send methods never use employeeId, companyId, clockEventId, commentId,
        /// parentJobId or jobId.
        /// </summary>
        public Task<HttpStatusCode> SendTestNotification(int employeeId) => Task.FromResult(MockDataForRegistrationApi.SendTestNotificationStatusCode);

        public Task<HttpStatusCode> SendTestSync(int companyId) => Task.FromResult(MockDataForRegistrationApi.SendTestSyncStatusCode);

        public Task<HttpStatusCode> SendTestClockEventUpdateAsync(int employeeId, int clockEventId) => Task.FromResult(MockDataForRegistrationApi.SendTestClockEventUpdateStatusCode);

        public Task<HttpStatusCode> SendTestCompanyClockEventAsync(int companyId, int employeeId) => Task.FromResult(MockDataForRegistrationApi.SendTestCompanyClockEventCode);

        public Task<HttpStatusCode> SendTestNewNotificationsAsync(int employeeId, int commentId, int parentJobId) => Task.FromResult(MockDataForRegistrationApi.SendTestNewNotificationsStatusCode);

        public Task<HttpStatusCode> SendTestCommentMutatedAsync(int employeeId, int parentJobId) => Task.FromResult(MockDataForRegistrationApi.SendTestCommentMutatedStatusCode);

        public Task<HttpStatusCode> SendTestMobileAppSyncAsync(int employeeId, int jobId) => Task.FromResult(MockDataForRegistrationApi.SendTestMobileAppSyncStatusCode);

        public Task<HttpStatusCode> SendTestLogoutAsync(int employeeId) => Task.FromResult(MockDataForRegistrationApi.SendTestLogoutStatusCode);
    }
}
