namespace VelraNia.Mobile.UI.Models
{
    /// <summary>
    /// One employee's hour balances under one policy. Policy holds the policy's rules.
    /// </summary>
    public class TimeOffEmployeePolicyModel
    {
        public int TimeOffPolicyId { get; set; }

        public int CompanyId { get; set; }

        public int EmployeeId { get; set; }

        public decimal HoursRemaining { get; set; }

        public decimal HoursAvailable { get; set; }

        public decimal RequestedHours { get; set; }

        public TimeOffPolicy Policy { get; set; }

        public string AccrualMethodDescription { get; set; }
    }
}
