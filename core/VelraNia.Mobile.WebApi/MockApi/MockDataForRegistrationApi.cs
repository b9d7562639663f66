/*
 * Supplies the fixed answers MockRegistrationApi returns: one status code per operation and two
 * hard-coded device lists. Each Get method builds new DeviceInstallationModel objects on every
 * call, so results from separate calls share no instances.
 */
using VelraNia.Mobile.Models;
using System.Collections.Generic;
using System.Net;

namespace VelraNia.Mobile.WebApi.MockApi
{
    internal static class MockDataForRegistrationApi
    {
        /// <summary>
        /// Each field is static readonly and set to HttpStatusCode.OK, so every registration call
        /// the mock serves reports success; each field feeds exactly one method, so changing one
        /// field alters only that method's result.
        /// </summary>
        public static readonly HttpStatusCode UpdateDeviceStatusCode = HttpStatusCode.OK;
        public static readonly HttpStatusCode DeleteDeviceStatusCode = HttpStatusCode.OK;
        public static readonly HttpStatusCode SendTestNotificationStatusCode = HttpStatusCode.OK;
        public static readonly HttpStatusCode SendTestSyncStatusCode = HttpStatusCode.OK;
        public static readonly HttpStatusCode SendTestClockEventUpdateStatusCode = HttpStatusCode.OK;
        public static readonly HttpStatusCode SendTestCompanyClockEventCode = HttpStatusCode.OK;
        public static readonly HttpStatusCode SendTestNewNotificationsStatusCode = HttpStatusCode.OK;
        public static readonly HttpStatusCode SendTestCommentMutatedStatusCode = HttpStatusCode.OK;
        public static readonly HttpStatusCode SendTestMobileAppSyncStatusCode = HttpStatusCode.OK;
        public static readonly HttpStatusCode SendTestLogoutStatusCode = HttpStatusCode.OK;

        /// <summary>
        /// Three apns devices with installation ids abc, def and ghi, each with the upper-cased id
        /// as its handle.
        /// </summary>
        public static IEnumerable<DeviceInstallationModel> GetDevicesForEmployee()
        {
            return new List<DeviceInstallationModel>
            {
                GetDeviceInstallationModel("abc", "apns", "ABC"),
                GetDeviceInstallationModel("def", "apns", "DEF"),
                GetDeviceInstallationModel("ghi", "apns", "GHI")
            };
        }

        /// <summary>
        /// Three apns devices with ids 123, 456 and 789, each with the reversed id as its handle,
        /// so 123 gives 321.
        /// </summary>
        public static IEnumerable<DeviceInstallationModel> GetDevicesForCompany()
        {
            return new List<DeviceInstallationModel>
            {
                GetDeviceInstallationModel("123", "apns", "321"),
                GetDeviceInstallationModel("456", "apns", "654"),
                GetDeviceInstallationModel("789", "apns", "987")
            };
        }

        /// <summary>
        /// Tags starts as an empty list rather than null.
        /// </summary>
        private static DeviceInstallationModel GetDeviceInstallationModel(string installationId, string platform, string handle)
        {
            return new DeviceInstallationModel
            {
                InstallationId = installationId,
                Platform = platform,
                Handle = handle,
                Tags = new List<string>()
            };
        }
    }
}
