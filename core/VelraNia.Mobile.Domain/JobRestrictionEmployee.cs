/*
 * One row pairing a job id with an employee id, under its own key.
 */
namespace VelraNia.Mobile.Domain
{
    public class JobRestrictionEmployee
    {
        [PrimaryKey]
        [AutoIncrement]
        public int JobRestrictionEmployeeId { get; set; }
        public int JobId { get; set; }
        public int EmployeeId { get; set; }
    }
}
