using System;

namespace VelraNia.Mobile.UI.Models
{
    /// <summary>
    /// Time-off rules for one company. Accruals, carryover and balance limits are in hours.
    /// </summary>
    public class TimeOffPolicy
    {
        public int TimeOffPolicyId { get; set; }

        public int CompanyId { get; set; }

        /// <summary>
        /// Paid and PTO are the same value, so a check for either matches both.
        /// </summary>
        public CSTimeOffPolicyType Type { get; set; }

        public string PolicyName { get; set; }

        public decimal AnnualAccrualHours { get; set; }

        public bool UnlimitedPto { get; set; }

        public CSTimeOffAccrualMethod AccrualMethod { get; set; }

        public int WaitingPeriodDays { get; set; }

        public decimal MaxCarryoverHours { get; set; }

        public decimal MaxBalanceHours { get; set; }

        public DateTime DateCreated { get; set; }
    }
}
