/*
 * Display model for one break in a clock event, with formatted start, end and duration, and a
 * clone method.
 */
using System;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile
{
    public class ClockEventBreakModel : ICloneable
    {
        public int ClockEventBreakId { get; set; }
        public int ClockEventId { get; set; }
        public byte BreakType { get; set; }
        public bool IsPaid { get; set; }
        public DateTimeOffset Start { get; set; }
        public DateTimeOffset End { get; set; }
        public PositionModel EndPosition { get; set; }
        public PositionModel StartPosition { get; set; }
        public int Minutes { get; set; }

        /// <summary>
        /// The clock time under the stored offset, not converted to device local time.
        /// </summary>
        public string StartFormatted { get { return Start.DateTime.ToShortTimeString(); } }

        public string EndFormatted { get { return End.DateTime.ToShortTimeString(); } }

        public string DurationFormatted
        {
            get
            {
                // Shows only the hour and minute parts; 45 minutes gives "0h 45m".
                var span = TimeSpan.FromMinutes(Minutes);
                return string.Format("{0}h {1:D2}m", span.Hours, span.Minutes);
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the same StartPosition and EndPosition
        /// objects as the original.
        /// </summary>
        public ClockEventBreakModel Clone()
        {
            return (ClockEventBreakModel)MemberwiseClone();
        }

        /// <summary>
        /// Explicit ICloneable member that returns the typed clone as an object.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
