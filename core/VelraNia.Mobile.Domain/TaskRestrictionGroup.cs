/*
 * Stored link row that pairs a task id with a group id under an auto-numbered key.
 */
using SQLite.Net.Attributes;

namespace VelraNia.Mobile.Domain
{
    public class TaskRestrictionGroup
    {
        [PrimaryKey]
        [AutoIncrement]
        public int TaskRestrictionGroupId { get; set; }

        public int TaskId { get; set; }

        public int GroupId { get; set; }
    }
}
