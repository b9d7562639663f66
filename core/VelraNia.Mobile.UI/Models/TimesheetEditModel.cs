using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.UI.Models
{
    /// <summary>
    /// A time segment as the timesheet edit screen fills it in, for adding or editing it on the server.
    /// </summary>
    public class TimesheetEditModel
    {
        public int ClockEventId { get; set; }

        public IEnumerable<int> EmployeeIds { get; set; }

        /// <summary>
        /// DateTimeOffset keeps its own offset, so Start and End compare as instants even when they
        /// were entered in different offsets.
        /// </summary>
        public DateTimeOffset Start { get; set; }

        public DateTimeOffset End { get; set; }

        public int JobId { get; set; }

        public int TaskId { get; set; }

        public string Notes { get; set; }

        public IEnumerable<ClockEventBreakModel> Breaks { get; set; }

        public IEnumerable<AttachmentModel> Attachments { get; set; }

        public IEnumerable<VelraNia.Mobile.Models.ClockExceptionModel> Exceptions { get; set; }
    }
}
