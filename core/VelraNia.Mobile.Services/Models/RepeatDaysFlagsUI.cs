/*
 * Gives each weekday its own bit, from Sun at 1 to Sat at 64, so days combine with bitwise OR.
 */
using System;

namespace VelraNia.Mobile.Services.Models
{
    [Flags]
    public enum RepeatDaysFlagsUI
    {
        Sun = 1 << 0,
        Mon = 1 << 1,
        Tue = 1 << 2,
        Wed = 1 << 3,
        Thu = 1 << 4,
        Fri = 1 << 5,
        Sat = 1 << 6
    }
}
