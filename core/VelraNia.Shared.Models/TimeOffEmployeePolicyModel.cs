/*
 * Holds one employee's hour figures under one time-off policy, keyed by policy, company and
 * employee ids, with the full policy nested as a model.
 */
namespace VelraNia.Shared.Models
{
    public class TimeOffEmployeePolicyModel
    {
        public int TimeOffPolicyId { get; set; }
        public int CompanyId { get; set; }
        public int EmployeeId { get; set; }
        public decimal HoursRemaining { get; set; }
        public decimal HoursAvailable { get; set; }
        public decimal RequestedHours { get; set; }
        public TimeOffPolicyModel Policy { get; set; }
        public string AccuralMethodDescription { get; set; }
    }
}
