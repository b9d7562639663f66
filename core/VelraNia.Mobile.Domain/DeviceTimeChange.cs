/*
 * Logs a device time change as raw ticks and a time zone id. TimeStamp rebuilds the ticks as a UTC
 * DateTime and throws ArgumentOutOfRangeException when they fall outside DateTime's range.
 */
using System;
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Domain
{
    public class DeviceTimeChange
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public long DateTimeStampTicks { get; set; }

        public string TimeZoneId { get; set; }

        [Ignore]
        public DateTime TimeStamp
        {
            get { return new DateTime(this.DateTimeStampTicks, DateTimeKind.Utc); }
        }
    }
}
