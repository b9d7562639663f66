using System;
using System.Collections.Generic;

namespace VelraNia.Shared.Models
{
    /// <summary>
    /// Models one employee's time-off request under one policy, carrying its status, date range,
    /// total hours and per-day segments, each with its own start, end and minutes.
    /// </summary>
    public class TimeOffRequestModel
    {
        public int TimeOffRequestId { get; set; }
        public int CompanyId { get; set; }
        public int EmployeeId { get; set; }
        public int TimeOffPolicyId { get; set; }
        public CSTimeOffRequestStatus Status { get; set; }
        public string Description { get; set; }
        public string Response { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public decimal HoursTotal { get; set; }
        /// <summary>
        /// A plain int, so an unset approver reads as 0, not null.
        /// </summary>
        public int ApprovingEmployeeId { get; set; }
        public DateTime DateCreated { get; set; }

        public TimeOffPolicyModel Policy { get; set; }
        public List<TimeOffRequestDayModel> TimeOffDays { get; set; }
    }

    public class TimeOffRequestDayModel
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        /// <summary>
        /// A double, while HoursTotal is a decimal, so converting between them needs an explicit
        /// cast.
        /// </summary>
        public double Minutes { get; set; }
    }
}
