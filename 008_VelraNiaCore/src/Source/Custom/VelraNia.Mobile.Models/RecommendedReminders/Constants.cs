using Newtonsoft.Json;
using System;

namespace VelraNia.Mobile.Models.RecommendedReminders
{
    [Flags]
    public enum DayOfWeekFlags
    {
        Sun = 1,
        Mon = 2,
        Tue = 4,
        Wed = 8,
        Thu = 16,
        Fri = 32,
        Sat = 64
    }

    public enum TriggerState
    {
        ClockedIn,
        ClockedOut,
        OnBreak
    }
}
