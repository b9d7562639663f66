/*
 * Stored link row that pairs a task id with a job id under an auto-numbered key.
 */
using SQLite.Net.Attributes;

namespace VelraNia.Mobile.Domain
{
    public class TaskRestrictionJob
    {
        [PrimaryKey]
        [AutoIncrement]
        public int TaskRestrictionJobId { get; set; }

        public int TaskId { get; set; }

        public int JobId { get; set; }
    }
}
