/*
 * Row pairing an EmployeeId with one GroupId, under its own auto-increment key.
 */
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Domain
{
    public class EmployeePermissionRestrictionGroup
    {
        [PrimaryKey, AutoIncrement]
        public int EmployeePermissionRestrictionGroupId { get; set; }

        public int EmployeeId { get; set; }

        public int GroupId { get; set; }
    }
}
