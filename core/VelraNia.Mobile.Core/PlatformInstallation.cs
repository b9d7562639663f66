/*
 * Abstract per-platform settings: each platform subclass supplies its assemblies, database file
 * path, and device and app details as read-only properties.
 */
using System.Collections.Generic;
using System.Reflection;

namespace VelraNia.Mobile.Core
{
    public abstract class PlatformInstallation
    {
        public abstract IEnumerable<Assembly> PlatformAssemblies { get; }

        public abstract string DatabasePath { get; }

        // Device Info
        public abstract string OS { get; }
        public abstract string AppVersion { get; }
        public abstract string OSVersion { get; }
        public abstract string DeviceModel { get; }
        public abstract string AppName { get; }
    }
}
