using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.UI.Models
{
    public class TimeOffRequestModel
    {
        public int TimeOffRequestId { get; set; }

        public int CompanyId { get; set; }

        public int EmployeeId { get; set; }

        public int TimeOffPolicyId { get; set; }

        /// <summary>
        /// Requested and Upcoming read back as Pending and Approved.
        /// </summary>
        public CSTimeOffRequestStatus Status { get; set; }

        public string Description { get; set; }

        public string Response { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public decimal HoursTotal { get; set; }

        public int ApprovingEmployeeId { get; set; }

        public DateTime DateCreated { get; set; }

        public TimeOffPolicy Policy { get; set; }

        /// <summary>
        /// Starts as an empty list, so it is null only if set that way.
        /// </summary>
        public List<TimeOffRequestDayModel> TimeOffDays { get; set; } = new List<TimeOffRequestDayModel>();
    }

    /// <summary>
    /// One day of a request. Minutes is a double, while the request total is decimal hours.
    /// </summary>
    public class TimeOffRequestDayModel
    {
        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public double Minutes { get; set; }

        /// <summary>
        /// Back-reference to the owning request. Adding a day to TimeOffDays does not set it.
        /// </summary>
        public TimeOffRequestModel Parent { get; set; }
    }
}
