/*
 * Drives a job picker view on top of the shared picker base, adding an add-job button and an
 * embedded search bar setting. Each appearance re-subscribes to add-button taps and shows the
 * button only when the employee's permissions allow mobile job adding. Disappearing drops the
 * subscription.
 */
namespace VelraNia.Mobile.UI.TimeTracking.JobPicker
{
    using VelraNia.Locale;
    using VelraNia.Mobile.Interfaces;
    using VelraNia.Mobile.Services.Employees;
    using VelraNia.Mobile.Services.Synchronization;
    using VelraNia.Mobile.UI.Pickers;
    using VelraNia.Mobile.UI.TimeTracking.Models;
    using System;

    public class JobPickerViewDriver : PickerViewDriverBase<IJobPickerView, JobPickerItem>
    {
        private readonly IEmployeeService _employeeService;
        private readonly JobPickerParams _jobPickerParams;
        /// <summary>
        /// Held from appear to disappear, so taps are handled only while the view is on screen.
        /// </summary>
        private IDisposable _addButtonTap;

        public JobPickerViewDriver(IJobPickerView view,
            IReportingService reporting,
            INetworkStatus networkStatus,
            IEmployeeService employeeService,
            JobPickerParams viewParams,
            IPushObjectEventNotification pushObjectEventNotification)
            : base(view, reporting, viewParams, networkStatus, LocalizedStrings.LoadingJobs, LocalizedStrings.NoMatchingJobs, pushObjectEventNotification)
        {
            _employeeService = employeeService;
            _jobPickerParams = viewParams;
        }

        protected override void OnViewAppeared(IJobPickerView view)
        {
            // Disposing first means two appears in a row leave one subscription, not two that
            // would each push the add-job view.
            _addButtonTap?.Dispose();
            _addButtonTap = view.AddButtonTapped.Subscribe(OnAddButtonTapped);

            // Null permissions count as no permission; this code only shows the button and never
            // hides it.
            if ((_employeeService.Permissions != null) && _employeeService.Permissions.MobileJobAdd)
            {
                view.ShowAddButton(true);
            }

            view.IsEmbeddedSearchBarVisible(_jobPickerParams.ShowEmbeddedSearchBar);

            base.OnViewAppeared(view);
        }

        protected override void OnViewDisappeared(IJobPickerView view)
        {
            _addButtonTap?.Dispose();
            _addButtonTap = null;

            base.OnViewDisappeared(view);
        }

        private void OnAddButtonTapped(object sender)
        {
            this.View.PushAddJobView();
        }
    }
}
