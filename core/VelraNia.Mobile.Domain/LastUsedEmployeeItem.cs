/*
 * Records when an employee last used the entity given by EntityId. TypeJob and TypeTask are string
 * values declared for EntityType.
 */
using System;
namespace VelraNia.Mobile.Domain
{
    public class LastUsedEmployeeItem
    {
        public const string TypeJob = "job";
        public const string TypeTask = "task";

        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        public int EmployeeId { get; set; }
        public int EntityId { get; set; }
        public DateTime LastUsedDate { get; set; }
        public string? EntityType { get; set; }
    }
}
