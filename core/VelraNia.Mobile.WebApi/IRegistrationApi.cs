using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    /// <summary>
    /// Device installation records, and test pushes the server is asked to send. Results are raw
    /// HttpStatusCode values, so callers compare them against OK themselves.
    /// </summary>
    public interface IRegistrationApi
    {
        Task<HttpStatusCode> UpdateDeviceInstallationAsync(DeviceInstallationModel deviceModel);
        Task<HttpStatusCode> DeleteDeviceInstallationAsync(string id);

        /// <summary>
        /// Obsolete with error set to true: any call through this interface fails to compile, but
        /// implementers still have to define it.
        /// </summary>
        [Obsolete("Method is not needed.  Use DateTime.UtcNow instead.", true)]
        Task<DateTime> GetServerUtcTimeAsync();

        /// <summary>
        /// Get all active Devices That is linked to the employee
        /// </summary>
        /// <returns>A collection of active devices for the employee</returns>
        Task<IEnumerable<DeviceInstallationModel>> GetDevicesForEmployee();

        /// <summary>
        /// Get ALL devices that are linked to your company code
        /// </summary>
        /// <returns>A collection of all active devices for the company</returns>
        Task<IEnumerable<DeviceInstallationModel>> GetDevicesForCompany();

        // Ask the server to send a test push notification of each kind
        Task<HttpStatusCode> SendTestNotification(int employeeId);
        Task<HttpStatusCode> SendTestSync(int companyId);
        Task<HttpStatusCode> SendTestClockEventUpdateAsync(int employeeId, int clockEventId);
        Task<HttpStatusCode> SendTestCompanyClockEventAsync(int companyId, int employeeId);
        Task<HttpStatusCode> SendTestNewNotificationsAsync(int employeeId, int commentId, int parentJobId);
        Task<HttpStatusCode> SendTestCommentMutatedAsync(int employeeId, int parentJobId);
        Task<HttpStatusCode> SendTestMobileAppSyncAsync(int employeeId, int jobId);
        Task<HttpStatusCode> SendTestLogoutAsync(int employeeId);
    }
}
