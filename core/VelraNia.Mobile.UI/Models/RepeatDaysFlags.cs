/*
 * Holds a weekday bit set and a repeat-cycle enum whose values are not consecutive.
 */
using System;

namespace VelraNia.Mobile.UI.Models
{
    [Flags]
    public enum RepeatDaysFlags
    {

        Sun = 1 << 0,
        Mon = 1 << 1,
        Tue = 1 << 2,
        Wed = 1 << 3,
        Thu = 1 << 4,
        Fri = 1 << 5,
        Sat = 1 << 6,
        /// <summary>
        /// None is 0, the empty set; Weekdays ORs Mon through Fri, so 2+4+8+16+32 = 62.
        /// </summary>
        None = 0,
        Sunday = Sun,
        Monday = Mon,
        Tuesday = Tue,
        Wednesday = Wed,
        Thursday = Thu,
        Friday = Fri,
        Saturday = Sat,
        Weekdays = Mon | Tue | Wed | Thu | Fri,
        MondayThruFriday = Weekdays
    }

    /// <summary>
    /// RepeatCycle is not marked Flags, and its values skip around: Daily 1, Weekly 2, Monthly 4,
    /// Weekdays 32, BiWeekly 64, Custom 128. The aliases reuse these values, so Weekly_Sun_V2
    /// equals BiWeekly.
    /// </summary>
    public enum RepeatCycle
    {
        Daily = 1,
        Weekly = 2,
        BiWeekly = 2 << 5,
        Weekdays = 2 << 4,
        Monthly = 2 << 1,
        Custom = 2 << 6,
        WeekDays = Weekdays,
        WeekDaysMonFri = Weekdays,
        Weekly_MonFri = Weekdays,
        Weekly_Sun = Weekly,
        Weekly_Sun_V2 = BiWeekly
    }
}
