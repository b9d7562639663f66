/*
 * Map marker models for GPS points. The base type titles a point with its timestamp in local time,
 * formatted with the format given at construction. The clock punch subtype replaces that title
 * with fixed text passed to its constructor.
 */
using System;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Domain.GpsTrak;

namespace VelraNia.Mobile
{
    public class GpsTrakLocationModel
    {
        private readonly CSDateTimeFormat _format;

        /// <summary>
        /// Computed on every read: the UTC timestamp goes to local time, then to a short date-time
        /// string in the stored format.
        /// </summary>
        public virtual string Title
        {
            get
            {
                var iso = new CSDateTimeLocale(UtcTimeStamp.ToLocalTime(), _format);
                return iso.ShortDateTime;
            }
        }

        public int ClockEventLocationId { get; set; }

        public double Accuracy { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public bool IsSelected { get; set; }

        public string MarkerColor { get; set; }
        public DateTime UtcTimeStamp { get; set; }

        public GpsTrakLocationModel(CSDateTimeFormat format)
        {
            _format = format;
        }
    }

    public class GpsTrakClockPunchLocationModel: GpsTrakLocationModel
    {
        /// <summary>
        /// A get-only override set once in the constructor, so the title stays the given text and
        /// the timestamp plays no part in it.
        /// </summary>
        public override string Title { get; }

        public GpsTrakClockPunchLocationModel(string title, CSDateTimeFormat format) : base(format)
        {
            Title = title;
        }
    }
}
