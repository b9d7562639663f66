/*
 * Drives a job picker screen on top of a shared job-task driver base. While the view is visible,
 * it subscribes to the view's add-button and job-selection streams. It shows the add button when
 * the employee's permissions allow adding jobs, and forwards a chosen job to the JobSelected
 * member of the parameters it was given. Both appear and disappear hooks do their own work before
 * delegating to the base class.
 */
using System;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Interfaces.Views;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.WebApi;
using VelraNia.Mobile.Persistence;

namespace VelraNia.Mobile.UI.TimeTracking.JobPicker
{
    public class JobPickerViewDriver<T> : JobTaskViewDriverBase<IJobPickerView, T>
        where T : class
    {
        private const string Loading = "Loading Jobs";
        private readonly JobPickerParams<T> _viewParams;
        private readonly IEmployeeService _employeeService;
        
        private IDisposable _addButtonTap;
        private IDisposable _jobSelected;

        public JobPickerViewDriver(
            IJobPickerView view,
            ReportingService reporting,
            INetworkStatus networkStatus,
            ISynchronizer synchronizer,
            IEmployeeService employeeService,
            JobPickerParams<T> viewParams)
            : base(view, reporting, viewParams, networkStatus, synchronizer, Loading)
        {
            _viewParams = viewParams;
            _employeeService = employeeService;
        }

        protected override void OnViewAppeared(IJobPickerView view)
        {
            // Disposing any earlier subscription before resubscribing stops a view that appears
            // again from running each handler twice.
            _addButtonTap?.Dispose();
            _addButtonTap = view.AddButtonTapped.Subscribe(OnAddButtonTapped);
            
            _jobSelected?.Dispose();
            _jobSelected = view.JobSelected.Subscribe(OnJobSelected);

            // If permissions have not been loaded yet, ShowAddButton is not called at all.
            if (_employeeService.Permissions != null)
            {
                if (_employeeService.Permissions.MobileJobAdd)
                    view.ShowAddButton(true);
            }

            base.OnViewAppeared(view);
        }

        protected override void OnViewDisappeared(IJobPickerView view)
        {
            _addButtonTap?.Dispose();
            _jobSelected?.Dispose();

            base.OnViewDisappeared(view);
        }

        private void OnAddButtonTapped(object sender)
        {
            // Navigation is left to the view, and the sender argument is ignored.
            View.PushAddJobView();
        }

        private void OnJobSelected(Job selectedJob)
        {
            _viewParams.JobSelected(selectedJob);
        }
    }
}
