/*
 * Totals for a timesheet period, in minutes by category, together with its clock events and
 * time-off requests.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.UI.Models;

namespace VelraNia.Mobile.UI.Models
{
    public class TimeSheetModel
    {
        public DateTimeOffset Start { get; set; }

        public DateTimeOffset End { get; set; }

        /// <summary>
        /// The totals are plain stored values; nothing here recomputes them from the lists.
        /// </summary>
        public int TotalMinutesBillable { get; set; }

        public int TotalMinutesBreak { get; set; }

        public int TotalMinutesRegular { get; set; }

        public int TotalMinutesOvertime { get; set; }

        public int TotalMinutesDoubletime { get; set; }

        public int TotalTimeOffMinutes { get; set; }

        public bool HasTimeAssociated
        {
            // Either list having entries is enough, so a period with only time off still has time;
            // both lists are tested with IsNullOrEmpty.
            get { return !ClockEvents.IsNullOrEmpty() || !TimeOffRequests.IsNullOrEmpty(); }
        }

        public List<ClockEventModel> ClockEvents { get; set; }

        public List<TimeOffRequestModel> TimeOffRequests { get; set; }
    }
}
