/*
 * Holds a device's push-notification registration: hub id, OS name, device id, tags and the
 * IsUsedForThisDevice flag.
 */
using System.Collections.Generic;
namespace VelraNia.Mobile.Domain
{
    public class DeviceInstallation
    {
        public string? NotificationHubId { get; set; }
        public string? OSName { get; set; }
        public string? VelraNiaDeviceId { get; set; }
        public IEnumerable<string>? Tags { get; set; }
        public bool IsUsedForThisDevice { get; set; }
    }
}
