/*
 * Holds the operating system, app and device details as read-only values, all set once through the
 * constructor.
 */
namespace VelraNia.Mobile
{
    public class PlatformInfo
    {
        public string OS { get; }
        public string AppVersion { get; }
        public string OSVersion { get; }
        public string DeviceModel { get; }
        public string AppName { get; }

        public PlatformInfo(string os, string appVersion, string osVersion, string deviceModel, string appName)
        {
            OS = os;
            AppVersion = appVersion;
            OSVersion = osVersion;
            DeviceModel = deviceModel;
            AppName = appName;
        }
    }
}
