using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Domain
{
    /// <summary>
    /// Link row with one entry per employee and group membership.
    /// </summary>
    public class EmployeeGroup
    {
        [PrimaryKey, AutoIncrement]
        public int EmployeeGroupId { get; set; }

        public int EmployeeId { get; set; }

        public int GroupId { get; set; }
    }
}
