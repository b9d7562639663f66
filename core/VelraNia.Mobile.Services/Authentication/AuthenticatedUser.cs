using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;

namespace VelraNia.Mobile.Services.Authentication
{
    public class AuthenticatedUser : User
    {
        /// <summary>
        /// employee must not be null, because it is dereferenced here and by EmployeeId.
        /// </summary>
        public AuthenticatedUser(Employee employee)
        {
            Employee = employee;
            // Permissions stays null when the employee has none, so callers must check it before
            // reading flags.
            Permissions = employee.Permissions == null ? null : new EmployeePermissions(employee.Permissions);
        }

        public Employee Employee { get; }

        public EmployeePermissions Permissions { get; }

        public override bool IsAuthenticated => true;

        public override int EmployeeId => Employee.EmployeeId;

        public class EmployeePermissions
        {
            public EmployeePermissions(EmployeePermission permission)
            {
                LocationServicesRequired = permission.LocationServicesRequired;
                // Taken from LocationInBackground. The names differ, but the value is the same.
                GpsTrakEnabled = permission.LocationInBackground;
            }

            public bool LocationServicesRequired { get; }

            /// <summary>
            /// The employee's location is tracked while clocked in (background location).
            /// </summary>
            public bool GpsTrakEnabled { get; }
        }
    }
}
