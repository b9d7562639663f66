/*
 * Event arguments that carry an EmployeePermission value, set once in the constructor and
 * read-only afterward.
 */
using System;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Interfaces
{
    public class EmployeePermissionsSyncedEventArgs : EventArgs
    {
        public EmployeePermission Permissions { get; }

        public EmployeePermissionsSyncedEventArgs(EmployeePermission perms)
        {
            Permissions = perms;
        }
    }
}
