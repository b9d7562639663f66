using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Droid.Features.Kiosk
{
    /// <summary>
    /// The admin who opened the kiosk. It is carried as JSON in the activity intent, and
    /// User.KioskPin unlocks exit.
    /// </summary>
    public class KioskAdminModel
    {
        public Employee User { get; set; }
        public EmployeePermission Permissions { get; set; }

        public KioskAdminModel(Employee user, EmployeePermission permissions)
        {
            User = user;
            Permissions = permissions;
        }
    }
}
