/*
 * Immutable nearby-jobs setting. Json.NET builds it through the marked constructor, so the
 * parameter names must keep matching the property names.
 */
using Newtonsoft.Json;

namespace VelraNia.Mobile.Domain
{
    public class NearbyJobsSetting
    {
        /// <summary>
        /// Returns a new instance on each read: enabled, at most 3 jobs, a distance of 20, and the
        /// distance flag for miles set to true.
        /// </summary>
        public static NearbyJobsSetting Default => new NearbyJobsSetting(true, 3, 20, true);

        public bool IsEnabled { get; }

        public int MaxCount { get; }

        public int JobDistance { get; }

        public bool JobDistanceIsMiles { get; }

        [JsonConstructor]
        public NearbyJobsSetting(bool isEnabled, int maxCount, int jobDistance, bool jobDistanceIsMiles)
        {
            IsEnabled = isEnabled;
            MaxCount = maxCount;
            JobDistance = jobDistance;
            JobDistanceIsMiles = jobDistanceIsMiles;
        }
    }
}
