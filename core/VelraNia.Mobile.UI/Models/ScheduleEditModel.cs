/*
 * Form state for creating or editing a scheduled event: dates and times, selected employees and
 * groups, job and task, all-day and repeat settings. The extensions turn a repeat cycle into a
 * display name and a set of day flags into a comma-separated list for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.UI.Models
{
    public class ScheduleEditModel
    {
        public int ScheduleEventId { get; set; }

        /// <summary>
        /// Dates and times are held apart, as DateTime dates and TimeSpan times of day.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }

        /// <summary>
        /// Starts as an empty array rather than null, so it can be enumerated before any selection.
        /// </summary>
        public int[] SelectedEmployeeIds { get; set; } = new int[0];

        public int[] SelectedGroupIds { get; set; } = new int[0];

        public string Notes { get; set; }

        public int SelectedJobId { get; set; }

        public int? SelectedTaskId { get; set; }

        public bool IsAllDay { get; set; }

        public bool DoesRepeat { get; set; }

        /// <summary>
        /// Null when the repeat has no end date set.
        /// </summary>
        public DateTime? RepeatEndsOn { get; set; }

        public RepeatCycle Cycle { get; set; }

        /// <summary>
        /// Flags enum, so several days can be set together.
        /// </summary>
        public RepeatDaysFlags RepeatDays { get; set; }

        public int? ScheduleEventRecurrenceId { get; set; }
    }

    public static class ScheduleEditModelExtensions
    {

        /// <summary>
        /// Returns null for any cycle not listed here, so callers must allow for a null name.
        /// </summary>
        public static string GetName(this RepeatCycle source)
        {
            switch (source)
            {
                case RepeatCycle.Daily:
                    return "Daily";
                case RepeatCycle.Monthly:
                    return "Monthly";
                case RepeatCycle.Weekdays:
                    return "Weekdays (Mon-Fri)";
                case RepeatCycle.Weekly:
                    return "Weekly";
                case RepeatCycle.BiWeekly:
                    return "Bi-Weekly";
            }

            return null;
        }

        /// <summary>
        /// Days are always listed Sunday first, whatever order the flags were set in; Mon, Wed and
        /// Fri give "Mon, Wed, Fri".
        /// </summary>
        public static string GetDays(this RepeatDaysFlags dayFlags)
        {
            var days = new List<string>();

            if (dayFlags.HasFlag(RepeatDaysFlags.Sun)) { days.Add("Sun"); }
            if (dayFlags.HasFlag(RepeatDaysFlags.Mon)) { days.Add("Mon"); }
            if (dayFlags.HasFlag(RepeatDaysFlags.Tue)) { days.Add("Tue"); }
            if (dayFlags.HasFlag(RepeatDaysFlags.Wed)) { days.Add("Wed"); }
            if (dayFlags.HasFlag(RepeatDaysFlags.Thu)) { days.Add("Thu"); }
            if (dayFlags.HasFlag(RepeatDaysFlags.Fri)) { days.Add("Fri"); }
            if (dayFlags.HasFlag(RepeatDaysFlags.Sat)) { days.Add("Sat"); }
            // Aggregate with no seed throws on an empty list, so no flags must return "" before
            // it.
            if (days.Count == 0) return "";
            return days.Aggregate((a, b) => a + ", " + b);
        }
    }
}
