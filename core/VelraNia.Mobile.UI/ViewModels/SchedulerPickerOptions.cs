/*
 * Bundles the scheduler picker's tab list with the employee and job picker parameters, as settable
 * properties without defaults.
 */
using System.Collections.Generic;
using VelraNia.Mobile.UI.Pickers.EmployeePicker;
using VelraNia.Mobile.UI.TimeTracking.JobPicker;

namespace VelraNia.Mobile.UI.ViewModels
{
    public class SchedulerPickerOptions
    {
        public List<SchedulerTab> TabList { get; set; }
        public EmployeePickerParams EmployeeParams { get; set; }
        public JobPickerParams JobParams { get; set; }
    }
}
