/*
 * Extends the shared job/task list driver for picking a task. On appearance it subscribes to task
 * selection and the add button, shows the add button when permissions allow it, and then lets the
 * base class wire search and refresh. On disappearance it disposes its own subscriptions before
 * the base class disposes its own. A selected task is forwarded to the params' TaskSelected
 * callback.
 */
using System;
using System.Reactive.Linq;
using VelraNia.Domain;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Filesystem;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.SystemCapabilities;
using VelraNia.Mobile.UI.TimeTracking.Models;

namespace VelraNia.Mobile.UI.TimeTracking.TaskPicker
{
    public class TaskPickerViewDriver<T> : JobTaskViewDriverBase<ITaskPickerView, T> where T : class
    {
        private const string Loading = "Loading Tasks";

        private readonly TaskPickerParams<T> _viewParams;

        private readonly IEmployeeService _employeeService;

        public TaskPickerViewDriver(ITaskPickerView view, TaskPickerParams<T> viewParams, ReportingService reporting, ISynchronizer synchronizer, IEmployeeService employeeService, INetworkStatus networkStatus) : base(view, reporting, viewParams, networkStatus, synchronizer, Loading)
        {
            _viewParams = viewParams;
            _employeeService = employeeService;
            SetView(view);
        }

        private System.IDisposable _taskSelected, _addButtonTapped;

        protected override void OnViewAppeared(ITaskPickerView view)
        {
            _taskSelected?.Dispose();

            _taskSelected = View.TaskSelected.Subscribe(OnTaskSelected);

            _addButtonTapped?.Dispose();

            _addButtonTapped = View.AddButtonTapped.Subscribe(OnAddButtonTapped);

            // The add button is shown only when Permissions exists and MobileTaskAdd is true; this
            // method never hides it.
            if (_employeeService.Permissions != null && _employeeService.Permissions.MobileTaskAdd) View.ShowAddButton(true);

            base.OnViewAppeared(view);
        }

        protected override void OnViewDisappeared(ITaskPickerView view)
        {
            _taskSelected?.Dispose();

            _addButtonTapped?.Dispose();

            base.OnViewDisappeared(view);
        }

        private void OnTaskSelected(TaskCode task)
        {
            // Invoke is called directly, so a params object built with a null callback throws
            // NullReferenceException here.
            _viewParams.TaskSelected.Invoke(task);
        }

        private void OnAddButtonTapped(object obj)
        {
            View.PushAddTaskView();
        }
    }

}
