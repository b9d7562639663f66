/*
 * Contract for a tabbed scheduler picker. The caller sets the available SchedulerTab values and
 * the selected one, while tab picks and nullable search text come back as streams. Employee or job
 * pickers are pushed with their parameters and tab.
 */
using System;
using VelraNia.Mobile.UI.Pickers.EmployeePicker;
using VelraNia.Mobile.UI.TimeTracking.JobPicker;
using VelraNia.Mobile.UI.ViewModels;
using VelraNia.Mobile.Views;

#nullable enable

namespace VelraNia.Mobile.UI.Views
{
    public interface ISchedulerPickerView : IView
    {
        IObservable<SchedulerTab> PickerTypeSelection { get; }

        IObservable<string?> SearchText { get; }

        void OnPickingTypesSet(SchedulerTab[] tabs);

        void OnPickerTypeSelected(SchedulerTab tab);

        void ClosePicker();

        void PushEmployeePickerView(EmployeePickerParams paramz, SchedulerTab tab);

        void PushJobPickerView(JobPickerParams paramz, SchedulerTab tab);
    }
}
