/*
 * Produces a one-line help text describing when a reminder fires. GetIndexHelpText dispatches on
 * the trigger's runtime type. Behavior triggers get an English phrase built from the clock event
 * and delay, and calendar triggers get a date or a daily or weekly schedule with an
 * invariant-culture time. Any other trigger, including null, returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using VelraNia.Mobile.Domain.Reminders;

namespace VelraNia.Mobile.UI.Helpers
{
    public static class ReminderExtensions
    {
        public static string GetIndexHelpText(this ReminderTrigger trigger)
        {
            switch (trigger)
            {
                case BehaviorTrigger bt:
                    return GetBehaviorTriggerStateDescription(bt);
                case CalendarTrigger ct:
                    return GetCalendarTriggerDescription(ct);
            }

            return string.Empty;
        }

        /// <summary>
        /// The delay decides both the wording and whether a duration follows. A zero or negative
        /// delay gives a present-tense phrase with no duration, such as "Instantly when clocking
        /// in". A positive delay gives, for example, "After clocked in for " plus 1 and HourSuffix,
        /// then 30 and MinuteSuffix.
        /// </summary>
        private static string GetBehaviorTriggerStateDescription(BehaviorTrigger bt)
        {
            var tsDelay = TimeSpan.FromMilliseconds(bt.DelayMilliseconds);
            var sb = new StringBuilder();
            var wordSuffix = string.Empty;
            if (tsDelay <= TimeSpan.Zero)
            {
                sb.Append("Instantly when ");
                wordSuffix = "ing";
            }
            else
            {
                sb.Append("After ");
                wordSuffix = "ed";
            }

            switch (bt.BehaviorState)
            {
                case ReminderBehaviorState.ClockOut:
                    sb.Append("clock" + wordSuffix + " out");
                    break;

                case ReminderBehaviorState.ClockIn:
                    sb.Append("clock" + wordSuffix + " in");
                    break;

                case ReminderBehaviorState.TakingBreak:
                    if (tsDelay <= TimeSpan.Zero)
                    {
                        sb.Append("taking break");
                    }
                    else
                    {
                        sb.Append("on break");
                    }
                    break;
            }

            if (tsDelay <= TimeSpan.Zero)
            {
                return sb.ToString();
            }

            sb.Append(" for ");
            // Only the Hours and Minutes components of the delay are read, so whole days and
            // seconds do not appear in the text.
            var tsHours = tsDelay.Hours;
            var tsMinutes = tsDelay.Minutes;

            if (tsHours > 0)
            {
                sb.Append(string.Format("{0}{1} ", tsHours, LocalizedStrings.HourSuffix));
            }

            if (tsMinutes > 0)
            {
                sb.Append(string.Format("{0}{1}", tsMinutes, LocalizedStrings.MinuteSuffix));
            }

            // Trim removes the space left after the hour part when the minute count is zero.
            return sb.ToString().Trim();
        }

        /// <summary>
        /// RecurrenceType values other than the three handled return null, not the empty string
        /// that GetIndexHelpText uses for unknown triggers.
        /// </summary>
        private static string GetCalendarTriggerDescription(CalendarTrigger ct)
        {
            switch (ct.RecurrenceType)
            {
                case CalendarTrigger.RecurrenceTypeNone:
                    // A one-off reminder shows month abbreviation, day, year and 12-hour time,
                    // formatted in the invariant culture.
                    return ct.TriggerDate.ToString("MMM d, yyyy @h:mm tt", CultureInfo.InvariantCulture);

                case CalendarTrigger.RecurrenceTypeDaily:
                    return string.Format(LocalizedStrings.DailyAtTime,
                        ct.TriggerDate.ToString("h:mm tt", CultureInfo.InvariantCulture));

                // When no repeat days are set, GetWeeklyDaysText supplies an empty string to the
                // format's day placeholder.
                case CalendarTrigger.RecurrenceTypeWeekly:
                    return string.Format(LocalizedStrings.WeeklyStringAtTime,
                        GetWeeklyDaysText(ct),
                        ct.TriggerDate.ToString("h:mm tt", CultureInfo.InvariantCulture));
            }

            return null;
        }

        /// <summary>
        /// Adds day abbreviations in Sunday-to-Saturday order from the flags. All seven days
        /// collapse to EveryDay, and none gives an empty string. Otherwise the days are
        /// comma-joined, so Monday and Wednesday give the M and W abbreviations.
        /// </summary>
        private static string GetWeeklyDaysText(CalendarTrigger trigger)
        {
            var selectedDayOfWeeks = new List<string>();
            var repeatDays = trigger.RepeatDays;

            if (repeatDays.HasFlag(RepeatDaysFlags.Sunday)) selectedDayOfWeeks.Add(LocalizedStrings.Su);
            if (repeatDays.HasFlag(RepeatDaysFlags.Monday)) selectedDayOfWeeks.Add(LocalizedStrings.M);
            if (repeatDays.HasFlag(RepeatDaysFlags.Tuesday)) selectedDayOfWeeks.Add(LocalizedStrings.Tu);
            if (repeatDays.HasFlag(RepeatDaysFlags.Wednesday)) selectedDayOfWeeks.Add(LocalizedStrings.W);
            if (repeatDays.HasFlag(RepeatDaysFlags.Thursday)) selectedDayOfWeeks.Add(LocalizedStrings.Th);
            if (repeatDays.HasFlag(RepeatDaysFlags.Friday)) selectedDayOfWeeks.Add(LocalizedStrings.F);
            if (repeatDays.HasFlag(RepeatDaysFlags.Saturday)) selectedDayOfWeeks.Add(LocalizedStrings.Sa);

            if (selectedDayOfWeeks.Count == 7)
            {
                return LocalizedStrings.EveryDay;
            }

            if (selectedDayOfWeeks.Count == 0)
            {
                return string.Empty;
            }

            return string.Join(", ", selectedDayOfWeeks);
        }
    }
}
