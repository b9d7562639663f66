/*
 * Builds display text for schedule events and repeat settings: a time range, a relative phrase
 * measured against the local clock, and localized names for repeat cycles, repeat weekdays and
 * time-off statuses. A null event produces an empty string rather than throwing. Enum lookups use
 * tables rebuilt per call and fall back to an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VelraNia.Mobile.UI.Models;

namespace VelraNia.Mobile.UI.Extensions
{
    public static class ScheduleExtension
    {
        /// <summary>
        /// Uses the invariant-culture pattern h:mm tt, so the range reads like 9:05 AM - 5:30 PM
        /// whatever the device locale. All-day events skip the times entirely.
        /// </summary>
        public static string GetWhenString(this ScheduleEventUIModel scheduleEventUiModel)
        {
            if (scheduleEventUiModel != null)
            {
                if (scheduleEventUiModel.IsAllDay)
                    return LocalizedStrings.AllDay;

                return scheduleEventUiModel.Start.DateTime.ToString("h:mm tt", CultureInfo.InvariantCulture) +
                       " - " +
                       scheduleEventUiModel.End.DateTime.ToString("h:mm tt", CultureInfo.InvariantCulture);
            }

            return string.Empty;
        }

        /// <summary>
        /// Checks run in order. First, an all-day event whose start date is today reads as today.
        /// Next, an event strictly between Start and End reads as happening now. Otherwise the
        /// event is treated as future or past. Start and End are compared through their DateTime
        /// parts against DateTime.Now.
        /// </summary>
        public static string GetTimeFromNowString(this ScheduleEventUIModel scheduleEventUIModel)
        {
            if (scheduleEventUIModel != null)
            {
                if (scheduleEventUIModel.IsAllDay && scheduleEventUIModel.Start.Date == DateTime.Now.Date)
                {
                    return LocalizedStrings.Today;
                }

                var nowDate = DateTime.Now;
                if (nowDate > scheduleEventUIModel.Start.DateTime && nowDate < scheduleEventUIModel.End.DateTime)
                {
                    return LocalizedStrings.HappeningNow;
                }

                if (nowDate < scheduleEventUIModel.Start.DateTime)
                {
                    // For a future event, a gap of 7 days or more is reported in whole weeks. For
                    // example, 15.5 days gives 2 weeks.
                    var tsDiff = scheduleEventUIModel.Start.DateTime - nowDate;
                    if (tsDiff.TotalDays >= 7)
                    {
                        var slot = (int)(tsDiff.TotalDays / 7);
                        return slot == 1 ? string.Format(LocalizedStrings.StartsInIntWeek, slot) : string.Format(LocalizedStrings.StartsInIntWeeks, slot);
                    }

                    // Under a full day, only the Hours component is shown, so a 45-minute gap
                    // reports 0 hours. From one day up to two days it reads as tomorrow. Beyond
                    // that it shows whole days, so 3.8 days gives 3.
                    if (tsDiff.TotalDays > 0)
                    {
                        if (tsDiff.TotalDays < 1)
                        {
                            return tsDiff.Hours == 1 ? string.Format(LocalizedStrings.StartsInIntHour, tsDiff.Hours) : string.Format(LocalizedStrings.StartsInIntHours, tsDiff.Hours);
                        }

                        if (tsDiff.TotalDays < 2) // 1 < TotalDays < 2
                        {
                            return LocalizedStrings.StartsTomorrow;
                        }

                        return string.Format(LocalizedStrings.StartsInIntDays, (int)tsDiff.TotalDays);
                    }

                    return LocalizedStrings.StartsSoon;
                }
                else
                {
                    // Otherwise the gap is measured from End to now, using the same week, hour,
                    // yesterday and day tiers as the future case.
                    var tsDiff = nowDate - scheduleEventUIModel.End.DateTime;
                    if (tsDiff.TotalDays >= 7)
                    {
                        var slot = (int)(tsDiff.TotalDays / 7);
                        return slot == 1 ? string.Format(LocalizedStrings.EndedIntWeekAgo, slot) : string.Format(LocalizedStrings.EndedIntWeeksAgo, slot);
                    }

                    if (tsDiff.TotalDays > 0)
                    {
                        if (tsDiff.TotalDays < 1)
                        {
                            return tsDiff.Hours == 1 ? string.Format(LocalizedStrings.EndedIntHourAgo, tsDiff.Hours) : string.Format(LocalizedStrings.EndedIntHoursAgo, tsDiff.Hours);
                        }

                        if (tsDiff.TotalDays < 2) // 1 < TotalDays < 2
                        {
                            return LocalizedStrings.EndedYesterday;
                        }

                        return string.Format(LocalizedStrings.EndedIntDaysAgo, (int)tsDiff.TotalDays);
                    }

                    return LocalizedStrings.EndedAFewHoursAgo;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Any RepeatCycle value not among these five keys returns an empty string.
        /// </summary>
        public static string GetRepeatCycleString(this RepeatCycle repeatCycle)
        {
            var dict = new Dictionary<RepeatCycle, string>
            {
                {RepeatCycle.Daily, LocalizedStrings.Daily},
                {RepeatCycle.Monthly, LocalizedStrings.Monthly},
                {RepeatCycle.Weekly_MonFri, LocalizedStrings.WeekDaysMonFri},
                {RepeatCycle.Weekly_Sun, LocalizedStrings.Weekly},
                {RepeatCycle.Weekly_Sun_V2, LocalizedStrings.BiWeekly},
            };

            return dict.GetValueOrDefault(repeatCycle, string.Empty);
        }

        /// <summary>
        /// HasFlag picks every day flag set in the value, and their abbreviated names are joined by
        /// commas. For example, Monday and Friday flags give the Mon and Fri labels. A value with
        /// no day flags set yields an empty string.
        /// </summary>
        public static string GetRepeatDaysFlagsString(this RepeatDaysFlags repeatDaysFlags)
        {
            var dictFlags = new Dictionary<RepeatDaysFlags, string>
            {
                { RepeatDaysFlags.Sunday, LocalizedStrings.Sun},
                { RepeatDaysFlags.Monday, LocalizedStrings.Mon},
                { RepeatDaysFlags.Tuesday, LocalizedStrings.Tue},
                { RepeatDaysFlags.Wednesday, LocalizedStrings.Wed},
                { RepeatDaysFlags.Thursday, LocalizedStrings.Thu},
                { RepeatDaysFlags.Friday, LocalizedStrings.Fri},
                { RepeatDaysFlags.Saturday, LocalizedStrings.Sat},
            };

            // get checked values
            var selectedFlagsKvp = dictFlags.Where(a => repeatDaysFlags.HasFlag(a.Key));
            var selectedFlags = selectedFlagsKvp.Select(a => a.Value).EmptyIfNull().ToList();

            if (!selectedFlags.IsNullOrEmpty())
            {
                return string.Join(", ", selectedFlags);
            }

            return string.Empty;
        }

        /// <summary>
        /// Maps the four time-off request states to localized text, and any other value yields an
        /// empty string.
        /// </summary>
        public static string GetTimeOffStatusString(this CSTimeOffRequestStatus status)
        {
            var dict = new Dictionary<CSTimeOffRequestStatus, string>
            {
                {CSTimeOffRequestStatus.Pending, LocalizedStrings.Pending},
                {CSTimeOffRequestStatus.Approved, LocalizedStrings.Approved},
                {CSTimeOffRequestStatus.Declined, LocalizedStrings.Declined},
                {CSTimeOffRequestStatus.Taken, LocalizedStrings.Taken},
            };

            return dict.GetValueOrDefault(status, string.Empty);
        }
    }
}
