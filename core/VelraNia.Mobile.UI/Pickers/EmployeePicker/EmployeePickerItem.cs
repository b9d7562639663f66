/*
 * Wraps an Employee as a searchable picker row, supplying the name match, visibility flag, section
 * heading and picker kind that the shared picker code queries through ISearchable. These members
 * are implemented explicitly, so they are reachable only through the interface.
 */
using System;
using VelraNia.Locale;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.Pickers.EmployeePicker
{
    public class EmployeePickerItem : ISearchable<EmployeePickerItem>
    {
        public Employee Employee { get; }

        public EmployeePickerItem(Employee employee, PickerSectionType sectionType)
        {
            Employee = employee;
            SectionType = sectionType;
        }

        /// <summary>
        /// Case-insensitive substring test on the full name, e.g. "ann" matches "Joanna"; an empty
        /// term matches every employee, and a null term throws.
        /// </summary>
        bool ISearchable<EmployeePickerItem>.IsMatch(string searchTerm) =>
            Employee.FullName.Contains(searchTerm, StringComparison.OrdinalIgnoreCase);

        bool ISearchable<EmployeePickerItem>.IsVisible { get; set; }

        public PickerSectionType SectionType { get; }

        string ISearchable<EmployeePickerItem>.SectionTitle
        {
            get
            {
                switch (SectionType)
                {
                    case PickerSectionType.RecentlyUsed:
                        return LocalizedStrings.RecentlyUsed;
                    case PickerSectionType.All:
                        return LocalizedStrings.AllEmployees;
                    // Any other section type gets no heading.
                    default:
                        return string.Empty;
                }
            }
        }

        PickerType ISearchable<EmployeePickerItem>.PickerType => PickerType.EmployeePicker;

        PickerDataItemType ISearchable<EmployeePickerItem>.ItemType => PickerDataItemType.Employee;
    }
}
