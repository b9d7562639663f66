/*
 * Stored link row that pairs a task id with an employee id under an auto-numbered key.
 */
using SQLite.Net.Attributes;

namespace VelraNia.Mobile.Domain
{
    public class TaskRestrictionEmployee
    {
        [PrimaryKey]
        [AutoIncrement]
        public int TaskRestrictionEmployeeId { get; set; }

        public int TaskId { get; set; }

        public int EmployeeId { get; set; }
    }
}
