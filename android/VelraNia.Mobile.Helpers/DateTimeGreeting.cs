/*
 * Picks a greeting from the device's local clock: hours before 12 give morning, hours before 17
 * give afternoon, and later hours give evening.
 */
using System;

namespace VelraNia.Mobile.Helpers
{
    public static class DateTimeGreeting
    {
        public static string GetGreeting()
        {
            // Only the hour is checked, so 16:59 gives Afternoon and 17:00 gives Evening.
            DateTime date = DateTime.Now;

            // Morning
            if (date.Hour < 12)
                return "Good Morning";
            // Afternoon
            else if (date.Hour < 17)
                return "Good Afternoon";
            // Evening
            else
                return "Good Evening";
        }
    }
}
