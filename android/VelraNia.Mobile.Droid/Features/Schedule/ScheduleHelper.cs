/*
 * Builds a short date label for a schedule event: just the start day, or a start-to-end range when
 * the event spans different calendar days.
 */
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.UI.Models;
using System;
using Xamarin.Essentials;

namespace VelraNia.Mobile.Droid.Features.Schedule
{
    public static class ScheduleHelper
    {
        public static string CreateScheduleStartEndText(ScheduleEventUIModel schedule, CSDateTimeFormat csDateTimeFormat)
        {
            var startDateLocale = new CSDateTimeLocale(schedule.Start.DateTime, csDateTimeFormat, false, false);
            var startDateShort = startDateLocale.FormattedAs("ddd MMM, d", "ddd d MMM", "ddd MMM, d");

            // Only the date parts are compared, so an event running from 09:00 to 17:00 on the
            // same day yields only the start text.
            if (schedule.Start.DateTime.Date != schedule.End.DateTime.Date)
            {
                var endDateLocale = new CSDateTimeLocale(schedule.End.DateTime, csDateTimeFormat, false, false);
                var endDateShort = endDateLocale.FormattedAs("ddd MMM, d", "ddd d MMM", "ddd MMM, d");

                // Start and end are joined with " - ".
                return $"{startDateShort} - {endDateShort}";
            }

            return startDateShort;
        }
    }
}
