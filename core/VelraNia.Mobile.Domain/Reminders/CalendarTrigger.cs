/*
 * Calendar reminder trigger with a trigger date, a recurrence type, and day and filter flags. The
 * flags are stored as int columns, while their enum properties are excluded from the table.
 */
using System;

namespace VelraNia.Mobile.Domain.Reminders
{
    public class CalendarTrigger : ReminderTrigger
    {
        public const int RecurrenceTypeNone = -1;
        public const int RecurrenceTypeDaily = 0;
        public const int RecurrenceTypeWeekly = 1;

        public int RecurrenceType { get; set; }
        
        public System.DateTime TriggerDate { get; set; }

        /// <summary>
        /// Stored mirrors of the flag enums; reading or writing the int updates the enum. For
        /// example, RepeatDaysInt 62 is 2+4+8+16+32, which is Mon through Fri, equal to Weekdays.
        /// </summary>
        public int RepeatDaysInt { get { return (int)this.RepeatDays; } set { this.RepeatDays = (RepeatDaysFlags)value; } }

        public int FilterFlagsInt { get { return (int)this.Filters; } set { this.Filters = (FilterFlags)value; } }

        [SQLite.Net.Attributes.Ignore]
        public FilterFlags Filters { get; set; }

        [SQLite.Net.Attributes.Ignore]
        public RepeatDaysFlags RepeatDays { get; set; }

        /// <summary>
        /// Any recurrence code other than -1 counts as repeating, including codes that are not
        /// listed.
        /// </summary>
        [SQLite.Net.Attributes.Ignore]
        public bool Repeats => this.RecurrenceType != RecurrenceTypeNone;
    }

    [Flags]
    public enum RepeatDaysFlags
    {
        Sun = 1,
        Mon = 2,
        Tue = 4,
        Wed = 8,
        Thu = 16,
        Fri = 32,
        Sat = 64,
        None = 0,
        Sunday = Sun,
        Monday = Mon,
        Tuesday = Tue,
        Wednesday = Wed,
        Thursday = Thu,
        Friday = Fri,
        Saturday = Sat,
        /// <summary>
        /// Weekdays sets five bits, for a value of 62.
        /// </summary>
        Weekdays = Mon | Tue | Wed | Thu | Fri
    }
    
    [Flags]
    public enum FilterFlags
    {
        None = 0,
        ClockedIn = 1,
        OnBreak = 2,
        ClockedOut = 4,
        /// <summary>
        /// Clock sets bits 1 and 4, for a value of 5, and leaves OnBreak out.
        /// </summary>
        Clock = ClockedIn | ClockedOut
    }
}
