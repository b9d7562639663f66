/*
 * Contract for listing device installations and sending test push messages, each test call taking
 * the ids its message concerns and returning a bool.
 */
using VelraNia.Mobile.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Services.Notifications
{
    public interface INotificationHubService
    {
        /// <summary>
        /// Neither listing method takes an id, so the employee or company scope has to come from
        /// the implementing object.
        /// </summary>
        Task<IEnumerable<DeviceInstallation>> GetDevicesForEmployee();
        Task<IEnumerable<DeviceInstallation>> GetDevicesForCompany();
        Task<bool> SendTestNotification(int employeeId);
        Task<bool> SendTestSync(int companyId);
        Task<bool> SendTestClockEventUpdateAsync(int employeeId, int clockEventId);
        Task<bool> SendTestCompanyClockEventAsync(int companyId, int employeeId);
        /// <summary>
        /// Takes both the comment id and its parent job id.
        /// </summary>
        Task<bool> SendTestNewNotificationsAsync(int employeeId, int commentId, int parentJobId);
        Task<bool> SendTestCommentMutatedAsync(int employeeId, int parentJobId);
        Task<bool> SendTestMobileAppSyncAsync(int employeeId, int jobId);
        Task<bool> SendTestLogoutAsync(int employeeId);
    }
}
