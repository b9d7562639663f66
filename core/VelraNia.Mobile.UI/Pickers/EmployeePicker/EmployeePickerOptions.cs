/*
 * Holds caller-supplied hooks for an employee picker: an asynchronous filter over candidate
 * employees and a callback receiving the chosen one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.Pickers.EmployeePicker
{
    public class EmployeePickerOptions
    {
        public Func<IEnumerable<Employee>, Task<IEnumerable<Employee>>> FilterEmployees;

        public Action<Employee> EmployeeSelectionMade { get; set; }
    }
}
