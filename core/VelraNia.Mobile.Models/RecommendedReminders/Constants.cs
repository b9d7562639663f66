/*
 * Defines day-of-week bit flags from Sunday 1 to Saturday 64, with AllDays 127 setting all seven,
 * plus clock-state triggers for reminders.
 */
using Newtonsoft.Json;
using System;

namespace VelraNia.Mobile.Models.RecommendedReminders
{
    [Flags]
    public enum DayOfWeekFlags
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
        AllDays = 127
    }

    public enum TriggerState
    {
        ClockedIn,
        ClockedOut,
        OnBreak,
        NoTrigger
    }
}
