/*
 * Stands in for IRegistrationApi. Every installation and test-notification method returns
 * HttpStatusCode.OK without using its arguments, device lists come back empty, and the server time
 * is the local clock read in UTC.
 */
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi.Registration
{
    public class MockRegistrationApi : IRegistrationApi
    {
        public Task<HttpStatusCode> UpdateDeviceInstallationAsync(DeviceInstallationModel deviceModel)
        {
            return Task.FromResult(HttpStatusCode.OK);
        }

        public Task<HttpStatusCode> DeleteDeviceInstallationAsync(string id)
        {
            return Task.FromResult(HttpStatusCode.OK);
        }

        /// <summary>
        /// DateTime.UtcNow has Kind Utc. Because it comes from the local clock, any offset a caller
        /// computes between this and the device time will be close to zero.
        /// </summary>
        public Task<DateTime> GetServerUtcTimeAsync()
        {
            return Task.FromResult(DateTime.UtcNow);
        }

        /// <summary>
        /// Returns an empty sequence rather than null, so callers can enumerate it without a null
        /// check.
        /// </summary>
        public Task<IEnumerable<DeviceInstallationModel>> GetDevicesForEmployee()
        {
            return Task.FromResult(Enumerable.Empty<DeviceInstallationModel>());
        }

        public Task<IEnumerable<DeviceInstallationModel>> GetDevicesForCompany()
        {
            return Task.FromResult(Enumerable.Empty<DeviceInstallationModel>());
        }

        /// <summary>
        /// This and the other SendTest members ignore every id they receive, returning OK even for
        /// ids that match no employee, company or job.
        /// </summary>
        public Task<HttpStatusCode> SendTestNotification(int employeeId) => Task.FromResult(HttpStatusCode.OK);

        public Task<HttpStatusCode> SendTestSync(int companyId) => Task.FromResult(HttpStatusCode.OK);

        public Task<HttpStatusCode> SendTestClockEventUpdateAsync(int employeeId, int clockEventId) => Task.FromResult(HttpStatusCode.OK);

        public Task<HttpStatusCode> SendTestCompanyClockEventAsync(int companyId, int employeeId) => Task.FromResult(HttpStatusCode.OK);

        public Task<HttpStatusCode> SendTestNewNotificationsAsync(int employeeId, int commentId, int parentJobId) => Task.FromResult(HttpStatusCode.OK);

        public Task<HttpStatusCode> SendTestCommentMutatedAsync(int employeeId, int parentJobId) => Task.FromResult(HttpStatusCode.OK);

        public Task<HttpStatusCode> SendTestMobileAppSyncAsync(int employeeId, int jobId) => Task.FromResult(HttpStatusCode.OK);

        public Task<HttpStatusCode> SendTestLogoutAsync(int employeeId) => Task.FromResult(HttpStatusCode.OK);
    }
}
