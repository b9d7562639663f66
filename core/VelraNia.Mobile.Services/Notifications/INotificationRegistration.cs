/*
 * Declares push notification registration. InstallAsync registers a device handle with tags and
 * returns an HTTP status. StoreDeviceHandle reports through an out flag whether the handle is new.
 * The remaining members map between platform names and OS names.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Services.Notifications
{
    public interface INotificationRegistration
    {
        Task<HttpStatusCode> InstallAsync(string handle, List<string> tags);
        
        Task<bool> UnInstallAsync();
        
        void StoreDeviceHandle(string handle, out bool isNewHandle);

        string GetDeviceHandle();
        
        bool IsAzureRegistrationExpired();

        string GetDeviceOSName(string platform);

        string GetDevicePlatformName(string osName);
    }
}
