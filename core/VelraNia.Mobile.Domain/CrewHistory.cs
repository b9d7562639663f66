/*
 * Records one crew snapshot by its creation time, formats that time for display, and compares
 * snapshots by it alone.
 */
using System;
using System.Collections.Generic;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Domain
{
    public class CrewHistory : IDataAccessCompare<CrewHistory>
    {
        [PrimaryKey, AutoIncrement]
        public int CrewHistoryId { get; set; }

        public DateTime DateCreated { get; set; }

        [Ignore]
        public List<int> CrewMemberIds { get; set; }

        /// <summary>
        /// A UTC DateCreated is converted to local time through DateTimeOffset, while local or
        /// unspecified values stay as they are. The locale's Time text is returned when
        /// DateCreated's date equals today's local date, and its ShortDateTime text otherwise.
        /// </summary>
        public string GetDateTimeString(CSDateTimeFormat format)
        {
            var timeStamp = new DateTimeOffset(this.DateCreated);

            var domainLocale = new CSDateTimeLocale(timeStamp.LocalDateTime, format, false, false);

            if (this.DateCreated.Date == DateTime.Now.Date)
            {
                return domainLocale.Time;
            }
            else
            {
                return domainLocale.ShortDateTime;
            }
        }

        /// <summary>
        /// Only DateCreated is compared, via WithoutMilliSeconds, so CrewHistoryId and
        /// CrewMemberIds never make two snapshots differ.
        /// </summary>
        public bool AreDifferent(CrewHistory data)
        {
            if (
                DateCreated.WithoutMilliSeconds() != data.DateCreated.WithoutMilliSeconds())
            {
                return true;
            }
            return false;
        }
    }
}
