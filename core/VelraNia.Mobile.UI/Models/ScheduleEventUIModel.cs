using System;
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.UI.Extensions;

namespace VelraNia.Mobile.UI.Models
{
    /// <summary>
    /// A scheduled shift as the schedule screens show it: the web schedule event with its employee, task and recurrence.
    /// </summary>
    public class ScheduleEventUIModel
    {
        public int ScheduleEventId { get; set; }

        public int? ScheduleEventRecurrenceId { get; set; }

        public int EmployeeId { get; set; }

        public string EmployeeName { get; set; }

        public string EmployeeColor { get; set; }

        public int JobId { get; set; }

        public string JobName { get; set; }

        public string JobNumber { get; set; }

        public string JobColor { get; set; }

        public string JobDescription { get; set; }

        public int? TaskId { get; set; }

        public string TaskName { get; set; }

        public string TaskNumber { get; set; }

        public string Street1 { get; set; }

        public string Street2 { get; set; }

        public string Street3 { get; set; }

        public string Street4 { get; set; }

        public string Street5 { get; set; }

        public string StreetCombined { get; set; }

        public string City { get; set; }

        public string StateProv { get; set; }

        public string Country { get; set; }

        public string PostalCode { get; set; }

        public string Notes { get; set; }

        public bool IsAllDay { get; set; }

        public DateTimeOffset Start { get; set; }

        public DateTimeOffset End { get; set; }

        public IEnumerable<AttachmentModel> Attachments { get; set; }

        public EventRecurrence Recurrence { get; set; }

        /// <summary>
        /// Only Recurrence is checked; ScheduleEventRecurrenceId plays no part here.
        /// </summary>
        public bool DoesRepeat => Recurrence != null;

        /// <summary>
        /// StateProv or Country on its own does not count as an address, and Street1 to Street5 are
        /// only covered through StreetCombined.
        /// </summary>
        public bool HasAddress => !string.IsNullOrWhiteSpace(StreetCombined) || !string.IsNullOrWhiteSpace(City) || !string.IsNullOrWhiteSpace(PostalCode);

        /// <summary>
        /// Blank parts are dropped and the rest trimmed. " Plumbing " and "42" give "Plumbing -
        /// 42", and two blanks give "".
        /// </summary>
        public string JobNameAndNumber => string.Join(" - ", new[] { JobName, JobNumber }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));

        public string When => this.GetWhenString();

        /// <summary>
        /// RepeatDays can combine several days. End marks when repetition stops.
        /// </summary>
        public class EventRecurrence
        {
            public RepeatCycle Cycle { get; set; }

            public DateTimeOffset End { get; set; }

            public RepeatDaysFlags RepeatDays { get; set; }
        }
    }
}
