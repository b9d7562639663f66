/*
 * Drives the task list on top of the shared picker driver. It adds an Add button, shown when the
 * employee's permissions allow adding tasks on mobile, and a tap on it pushes the add-task view.
 * The tap subscription is made on appear, before the base handler runs, and released on disappear,
 * before the base cleanup.
 */
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.TimeTracking.Models;
using System;
using System.Reactive.Linq;

namespace VelraNia.Mobile.UI.TimeTracking.TaskPicker
{
    public class TaskPickerViewDriver : PickerViewDriverBase<ITaskPickerView, TaskPickerItem>
    {
        private readonly IEmployeeService _employeeService;
        private IDisposable _addButtonTapped;

        public TaskPickerViewDriver(ITaskPickerView view,
            TaskPickerParams viewParams,
            IReportingService reporting,
            IEmployeeService employeeService,
            INetworkStatus networkStatus,
            IPushObjectEventNotification pushObjectEventNotification)
            : base(view,
                 reporting,
                 viewParams,
                 networkStatus,
                 LocalizedStrings.LoadingTasks,
                 LocalizedStrings.NoMatchingTasks,
                 pushObjectEventNotification)
        {
            _employeeService = employeeService;
        }
        protected override void OnViewAppeared(ITaskPickerView view)
        {
            _addButtonTapped?.Dispose();
            // The subscription is made even when the button is not shown.
            _addButtonTapped = View.AddButtonTapped.Subscribe(OnAddButtonTapped);

            // Null permissions count as not allowed. ShowAddButton(false) is never called, so
            // otherwise the button keeps whatever state the view starts with.
            if (_employeeService.Permissions != null && _employeeService.Permissions.MobileTaskAdd)
            {
                View.ShowAddButton(true);
            }

            base.OnViewAppeared(view);
        }
        protected override void OnViewDisappeared(ITaskPickerView view)
        {
            _addButtonTapped?.Dispose();
            _addButtonTapped = null;

            base.OnViewDisappeared(view);
        }

        /// <summary>
        /// Only pushes the view; the add-task driver handles saving.
        /// </summary>
        private void OnAddButtonTapped(object obj) => View.PushAddTaskView();
    }
}
