/*
 * Drives a scheduler picker view made of tabs, and remembers the ordinal of the last chosen tab in
 * the key-value store under "selected_scheduler_tab". If that key is missing, the constructor
 * seeds it. OnViewReady sends the tabs to the view sorted by ordinal, then selects the stored tab
 * if it still exists, or otherwise the lowest-ordinal tab. Choosing a tab, either at start or from
 * the view's selection stream while visible, saves its ordinal and pushes the employee or job
 * picker for its type. Any exception is reported and shown as an error on the view.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.UI.ViewModels;
using VelraNia.Mobile.UI.Views;

namespace VelraNia.Mobile.UI.Drivers
{
    public class SchedulerPickerViewDriver : VelraNia.Mobile.Drivers.ViewDriver<ISchedulerPickerView>
    {
        private SchedulerTab _currentViewItemTab;
        private readonly IReportingService _reportingService;
        private readonly SchedulerPickerOptions _pickerOptions;
        private readonly IKeyValueStore _keyValueStore;

        private IDisposable _typeSelectionSub;
        private IDisposable _searchTextSub;


        public SchedulerPickerViewDriver(ISchedulerPickerView view, IReportingService reportingService, SchedulerPickerOptions pickerOptions, IKeyValueStore keyValueStore)
        {
            _reportingService = reportingService;
            _pickerOptions = pickerOptions;
            _keyValueStore = keyValueStore;

            if (!_keyValueStore.ContainsKey("selected_scheduler_tab"))
            {
                // This takes the first tab in list order, not the one with the lowest ordinal. No
                // key is written when the options or tab list are null or empty.
                var firstTab = _pickerOptions?.TabList?.FirstOrDefault();
                if (firstTab != null)
                {
                    _keyValueStore.Set("selected_scheduler_tab", firstTab.Value.Ordinal);
                }
            }

            SetView(view);
        }

        protected override void OnViewReady(ISchedulerPickerView view)
        {
            var tabs = _pickerOptions.TabList
                .OrderBy(a => a.Ordinal)
                .ToArray();

            view.OnPickingTypesSet(tabs);

            // With no tabs, the view gets an empty list and no tab is selected or stored.
            if (tabs.Length == 0)
            {
                return;
            }

            var selectedType = tabs.FirstOrDefault().Ordinal;

            if (_keyValueStore.ContainsKey("selected_scheduler_tab"))
            {
                var type = _keyValueStore.GetInt("selected_scheduler_tab");
                // A stored ordinal that matches no current tab is ignored, and the lowest-ordinal
                // tab is used instead.
                if (tabs.Select(a => a.Ordinal).Contains(type))
                {
                    selectedType = type;
                }
            }

            var selectedTab = tabs.FirstOrDefault(a => a.Ordinal == selectedType);
            // This is called directly because the selection subscription is made only in
            // OnViewAppeared.
            OnTypeChanged(selectedTab);
        }

        protected override void OnViewAppeared(ISchedulerPickerView view)
        {
            _typeSelectionSub?.Dispose();
            _typeSelectionSub = view.PickerTypeSelection.Subscribe(OnTypeChanged);

            _searchTextSub?.Dispose();
            _searchTextSub = view.SearchText.Subscribe(OnSearchTextChanged);
        }

        protected override void OnViewDisappeared(ISchedulerPickerView view)
        {
            _typeSelectionSub?.Dispose();
            _typeSelectionSub = null;

            _searchTextSub?.Dispose();
            _searchTextSub = null;
        }

        private void OnTypeChanged(SchedulerTab pickerTab)
        {
            _currentViewItemTab = pickerTab;
            // The ordinal is saved before any view call, so the choice is kept even if pushing the
            // picker throws.
            _keyValueStore.Set("selected_scheduler_tab", pickerTab.Ordinal);

            try
            {
                var view = View;
                view.OnPickerTypeSelected(_currentViewItemTab);
                

                // Tab types other than EMPLOYEE and JOB select the tab but push no picker.
                switch (_currentViewItemTab.Type)
                {
                    case SchedulerPickerType.EMPLOYEE:
                        view.PushEmployeePickerView(_pickerOptions.EmployeeParams, _currentViewItemTab);
                        break;
                    case SchedulerPickerType.JOB:
                        view.PushJobPickerView(_pickerOptions.JobParams, _currentViewItemTab);
                        break;
                }
            }
            catch (Exception e)
            {
                ReportError(e);
            }
        }

        private void OnSearchTextChanged(string text)
        {
        }

        private void ReportError(Exception ex)
        {
            _reportingService.HandledException(ex);

            // View may be null by now; the exception is still reported first either way.
            View?.OnError(LocalizedStrings.SorryAnErrorOccurred);
        }
    }
}
