/*
 * Pairs one recorded clock-event location with the id of the timeline section it belongs to, and
 * formats that location's accuracy and local time for display.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.TimeTracking.Timeline
{
    public class GpsTrakItem
    {
        public ClockEventLocation Location{ get; }
        public Guid SectionId { get; }

        public GpsTrakItem(ClockEventLocation location, Guid sectionId)
        {
            Location = location;
            SectionId = sectionId;
        }

        /// <summary>
        /// Rounds accuracy to whole metres, then chooses a band: invalid coordinates or a raw
        /// accuracy of exactly zero give the weak-signal text; rounded values up to 35 are high, up
        /// to 85 medium, anything above low. Rounding is to even, so 35.5 becomes 36 (medium) while
        /// 34.5 becomes 34 (high).
        /// </summary>
        public string AccuracyDescription
        {
            get
            {
                var acc = Math.Round(Location.Accuracy, 0);
                if (!Location.HasValidCoordinates || Location.Accuracy == 0)
                    return LocalizedStrings.GPSSignalTooWeak;
                if (acc <= 35)
                    return $"{LocalizedStrings.HighAccuracy} ({acc}m)";
                if (acc <= 85)
                    return $"{LocalizedStrings.MediumAccuracy} ({acc}m)";
                return $"{LocalizedStrings.LowAccuracy} ({acc}m)";
            }
        }

        /// <summary>
        /// Converts the timestamp to the device's local time before formatting it in the short time
        /// format.
        /// </summary>
        public string TimeDisplay => new CSDateTimeLocale(Location.TimeStamp.LocalDateTime, CSDateTimeFormat.Short).Time;
    }
}
