/*
 * Drives the employee picker view on top of the shared picker driver, passing it employee-specific
 * loading and no-match messages. When the view appears it hides the add button and applies the
 * search-bar setting from the params before the base appearance logic runs.
 */
using VelraNia.Locale;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.Synchronization;

namespace VelraNia.Mobile.UI.Pickers.EmployeePicker
{
    public class EmployeePickerViewDriver : PickerViewDriverBase<IEmployeePickerView, EmployeePickerItem>
    {
        /// <summary>
        /// Kept typed as EmployeePickerParams so ShowEmbeddedSearchBar can be read; the same object
        /// is also handed to the base.
        /// </summary>
        private readonly EmployeePickerParams _employeePickerParams;

        public EmployeePickerViewDriver(IEmployeePickerView view, 
                                        IReportingService reportingService, 
                                        INetworkStatus networkStatus,
                                        EmployeePickerParams viewParams,
                                        IPushObjectEventNotification pushObjectEventNotification)
            : base(view, reportingService, viewParams, networkStatus, LocalizedStrings.LoadingEmployees, LocalizedStrings.NoMatchingEmployees, pushObjectEventNotification)
        {
            _employeePickerParams = viewParams;
        }

        protected override void OnViewAppeared(IEmployeePickerView view)
        {
            view.ShowAddButton(false);

            view.IsEmbeddedSearchBarVisible(_employeePickerParams.ShowEmbeddedSearchBar);
            base.OnViewAppeared(view);
        }
    }
}
