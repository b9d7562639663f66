/*
 * Only three bits exist: None 1, All 2 and Notes 4. Every other name aliases one of them, so Edit
 * equals AdminAccess.
 */
using System;

namespace VelraNia.Mobile.Services.Timesheets
{
    [Flags]
    public enum TimesheetsAccessControl
    {
        None = 1 << 0,
        All = 1 << 1,
        Notes = 1 << 2,
        View = None,
        Edit = All,
        EditNotes = Notes,
        AdminAccess = All,
        EditOthers = All,
        EditOwn = Notes,
        EmployeeNoteAccess = Notes,
        AllowedCrUdOwnNotes = Notes
    }
}
