/*
 * Represents one timeline row in one of two shapes: a clock event with an id, location, time and
 * type, or a section of GPS track points. The row also works as a read-only list over its track
 * points, so a grouped list can enumerate it directly. Its display strings come from the type, the
 * location and the switch flags set after construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Extensions;

namespace VelraNia.Mobile.UI.TimeTracking.Timeline
{
    public class TimelineDataItem : IReadOnlyList<GpsTrakItem>
    {
        /// <summary>
        /// Event shape: the empty array makes Count and enumeration yield zero rather than fail,
        /// and SectionId stays Guid.Empty.
        /// </summary>
        public TimelineDataItem(int eventId, ClockEventLocation eventLocation, DateTime eventTime, TimelineDataItemType itemType)
        {
            Id = eventId;
            ItemType = itemType;
            EventTime = eventTime;
            Location = eventLocation;
            GpsTrakItems = new GpsTrakItem[0];
        }

        /// <summary>
        /// Section shape: Location stays null, so Description and AccuracyDescription return empty
        /// strings, and Id and EventTime keep their defaults. The list reference is kept as given,
        /// so a null list makes Count and enumeration throw.
        /// </summary>
        public TimelineDataItem(Guid sectionId, IReadOnlyList<GpsTrakItem> gpsTraks, TimelineDataItemType itemType)
        {
            ItemType = itemType;
            GpsTrakItems = gpsTraks;
            SectionId = sectionId;
        }
        public Guid SectionId { get; }
        public int Id { get; }
        public ClockEventLocation Location { get;}
        public DateTime EventTime { get; }
        public TimelineDataItemType ItemType { get; }
        public IReadOnlyList<GpsTrakItem> GpsTrakItems { get; }
        public string TaskName { get; set; }
        public bool IsTaskSwitch { get; set; }
        /// <summary>
        /// Read only for Switch rows, where true shows the start-job text and false the generic
        /// switch text.
        /// </summary>
        public bool IsJobSwitch { get; set; }

        /// <summary>
        /// Returns empty when there is no location; otherwise the label for the type, with a space
        /// and the location-missing text added when coordinates are invalid. For example, a ClockIn
        /// with invalid coordinates gives the clock-in label followed by " " and the
        /// missing-location text. A ClockOut shows the end-job label, and a type with no case here
        /// gives empty.
        /// </summary>
        public string Description
        {
            get
            {
                if (Location == null)
                    return string.Empty;

                string locMissing = !Location.HasValidCoordinates ? " " + LocalizedStrings.LocationMissing : string.Empty;
                string returnString = string.Empty;

                switch (ItemType)
                {
                    case TimelineDataItemType.ClockIn:
                        returnString = LocalizedStrings.ClockIn + locMissing;
                        break;
                    case TimelineDataItemType.ClockOut:
                        returnString = LocalizedStrings.EndJob + locMissing;
                        break;
                    case TimelineDataItemType.StartBreak:
                        returnString = LocalizedStrings.StartBreak + locMissing;
                        break;
                    case TimelineDataItemType.EndBreak:
                        returnString = LocalizedStrings.EndBreak + locMissing;
                        break;
                    case TimelineDataItemType.Switch:
                        returnString = this.IsJobSwitch ? LocalizedStrings.StartJob + locMissing : LocalizedStrings.Switch + locMissing;
                        break;
                }

                return returnString;
            }
        }

        /// <summary>
        /// Uses the same bands as GpsTrakItem: rounded 35 or less is high, 85 or less medium,
        /// otherwise low. It first returns empty for rows without a location, such as GPS sections.
        /// </summary>
        public string AccuracyDescription
        {
            get
            {
                if (Location == null)
                    return string.Empty;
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
        /// Formats EventTime exactly as stored; unlike GpsTrakItem, there is no conversion to local
        /// time here.
        /// </summary>
        public string TimeDisplay => new CSDateTimeLocale(EventTime, CSDateTimeFormat.Short).Time;
        public IEnumerator<GpsTrakItem> GetEnumerator() => GpsTrakItems.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GpsTrakItems.GetEnumerator();

        /// <summary>
        /// Gets the number of elements in the collection.
        /// </summary>
        /// <returns>
        /// The number of elements in the collection. 
        /// </returns>
        public int Count => this.GpsTrakItems.Count();

        /// <summary>
        /// Delegates to the stored list, so an out-of-range index throws from that list.
        /// </summary>
        public GpsTrakItem this[int index] => GpsTrakItems[index];
    }
}
