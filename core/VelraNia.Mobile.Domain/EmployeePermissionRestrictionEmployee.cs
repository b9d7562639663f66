/*
 * Row pairing an EmployeeId with one RestrictEmployeeId, under its own auto-increment key.
 */
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Domain
{
    public class EmployeePermissionRestrictionEmployee
    {
        [PrimaryKey, AutoIncrement]
        public int EmployeePermissionRestrictionId { get; set; }

        public int EmployeeId { get; set; }

        public int RestrictEmployeeId { get; set; }
    }
}
