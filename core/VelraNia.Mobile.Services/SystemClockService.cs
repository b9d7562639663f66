using System;

namespace VelraNia.Mobile.Services
{
    /// <summary>
    /// The device clock and time zone.
    /// </summary>
    public class SystemClockService : ISystemClockService
    {
        public DateTime GetUtcNow()
        {
            return DateTime.UtcNow;
        }

        public DateTime GetLocalNow()
        {
            return DateTime.Now;
        }

        public DateTime ConvertToLocal(DateTime utcDateTime)
        {
            // The input is relabelled as UTC whatever its Kind, so a value that is already local
            // gets shifted a second time.
            return DateTime.SpecifyKind(utcDateTime, DateTimeKind.Utc).ToLocalTime();
        }

        public string GetTimeZoneName(DateTime dateTime)
        {
            // The date decides daylight saving. Example: a July date in a northern zone that
            // observes it yields the daylight name.
            return TimeZoneInfo.Local.IsDaylightSavingTime(dateTime) ? TimeZoneInfo.Local.DaylightName : TimeZoneInfo.Local.StandardName;
        }
    }
}
