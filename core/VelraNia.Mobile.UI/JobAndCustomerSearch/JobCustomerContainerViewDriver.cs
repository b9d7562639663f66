/*
 * Hosts a three-tab search screen (all, jobs, customers) and swaps the child search view shown
 * inside it when a tab is tapped. The selected tab index is kept in the key-value store under
 * "selected_search_tab", so it outlives this driver and decides which child is pushed when the
 * view becomes ready. Each child gets parameter objects whose callbacks pass picks to the caller's
 * JobCustomerContainerViewParam and write their current search text into _oldSearchText. That text
 * is the initial query of the next child, so a search carries over between tabs.
 */
using System;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.Pickers;

namespace VelraNia.Mobile.UI.JobAndCustomerSearch
{
    public class JobCustomerContainerViewDriver : ViewDriver<IJobCustomerContainerView>
    {
        #region Constants

        /// <summary>
        /// These indexes are the values stored under "selected_search_tab" and the cases handled in
        /// PushChildView.
        /// </summary>
        private const int AllTabIndex = 0;
        private const int JobsTabIndex = 1;
        private const int CustomersTabIndex = 2;

        #endregion Constants

        private readonly IPickerHelper _pickerHelper;
        private readonly ISynchronizer _synchronizer;
        private readonly JobCustomerContainerViewParam _viewParams;
        private readonly IReportingService _reportingService;
        private readonly IKeyValueStore _keyValueStore;

        /// <summary>
        /// Subscription to the view's tab taps; it is null when not subscribed, which lets
        /// OnViewReady subscribe only once until OnViewCompleted releases it.
        /// </summary>
        private IDisposable _tabTapped;
        /// <summary>
        /// Last search text reported by any child view; it starts empty, so the first child opens
        /// with no query.
        /// </summary>
        private string _oldSearchText = string.Empty;

        #region Constructors

        public JobCustomerContainerViewDriver(IJobCustomerContainerView view,
                                              IPickerHelper pickerHelper,
                                              JobCustomerContainerViewParam viewParams,
                                              ISynchronizer synchronizer,
                                              IReportingService reportingService,
                                              IKeyValueStore keyValueStore)
        {
            _pickerHelper = pickerHelper;
            _viewParams = viewParams;
            _synchronizer = synchronizer;
            _reportingService = reportingService;
            _keyValueStore = keyValueStore;

            // Seeds the all tab only when no earlier choice is stored, so a previously picked tab
            // is kept; this also ensures the GetInt calls below find the key.
            if (!_keyValueStore.ContainsKey("selected_search_tab"))
                _keyValueStore.Set("selected_search_tab", AllTabIndex);

            SetView(view);
        }

        #endregion Constructors

        #region Overrides

        protected override void OnViewReady(IJobCustomerContainerView view)
        {
            try
            {
                // The null check keeps a repeated ready call from adding a second subscription,
                // which would handle each tap twice.
                if (_tabTapped == null)
                    _tabTapped = view.TabTapped.Subscribe(OnTabTapped);
                PushChildView(_keyValueStore.GetInt("selected_search_tab"));
            }
            catch (Exception exception)
            {
                // Failures are reported and swallowed rather than rethrown.
                _reportingService.HandledException(exception);
            }
        }

        protected override void OnViewCompleted()
        {
            _tabTapped?.Dispose();
            // Cleared so that a later OnViewReady subscribes again.
            _tabTapped = null;
        }

        #endregion Overrides

        #region Private methods
        
        /// <summary>
        /// Pushes the child for the tab and then records the index; an index other than 0, 1 or 2
        /// pushes nothing but is still stored.
        /// </summary>
        private void PushChildView(int tabIndex)
        {
            switch (tabIndex)
            {
                case AllTabIndex:
                    View.PushJobCustomerSearchView(GetJobCustomerViewParams(_oldSearchText));
                    break;

                case JobsTabIndex:
                    View.PushJobSearchView(GetJobSearchViewParams(_oldSearchText));
                    break;

                case CustomersTabIndex:
                    View.PushCustomerSearchView(GetCustomerSearchParams(_oldSearchText));
                    break;
            }

            _keyValueStore.Set("selected_search_tab", tabIndex);
        }

        private void OnTabTapped(int tabIndex)
        {
            // Tapping the tab that is already selected is ignored, so its child is not pushed a
            // second time.
            if (_keyValueStore.GetInt("selected_search_tab") == tabIndex)
                return;
            PushChildView(tabIndex);
        }

        private JobCustomerSearchViewParam GetJobCustomerViewParams(string searchText)
        {
            // The first callback routes picks by item type: customer items go to CustomerSelected,
            // and every other type goes to JobSelected.
            return new JobCustomerSearchViewParam(selectedItem =>
            {
                if (selectedItem.ItemType == PickerDataItemType.Customer)
                    _viewParams.CustomerSelected(selectedItem.Customer);
                else
                    _viewParams.JobSelected(selectedItem.Job);

            }, s => _oldSearchText = s, searchText, PickerType.JobAndCustomerSearch)
            {
                // A "view more" tap carries an item type and the search text; it jumps straight to
                // that type's tab and stores it, so a later tap on the same tab is ignored. Other
                // item types do nothing.
                ViewMoreCallback = tuple =>
                {
                    switch (tuple.Item1)
                    {
                        case PickerDataItemType.Job:
                            View?.PushJobSearchView(GetJobSearchViewParams(tuple.Item2));
                            _keyValueStore.Set("selected_search_tab", JobsTabIndex);
                            break;
                        case PickerDataItemType.Customer:
                            View?.PushCustomerSearchView(GetCustomerSearchParams(tuple.Item2));
                            _keyValueStore.Set("selected_search_tab", CustomersTabIndex);
                            break;
                        default:
                            break;
                    }
                }
            };
        }

        private TimeTracking.JobSearch.JobSearchViewParams GetJobSearchViewParams(string searchText)
        {
            // Loads job items through the picker helper and forwards a pick to JobSelected; the
            // refresh callback syncs jobs and then reports true.
            return new TimeTracking.JobSearch.JobSearchViewParams(async () => await _pickerHelper.GetJobItems(true, PickerType.JobSearch), selectedJob =>
                {
                    _viewParams.JobSelected(selectedJob.Job);
                }, s => _oldSearchText = s, async () =>
                {
                    await _synchronizer.SyncJobs();
                    return true;
                }, initialSearchText: searchText, pickerType: PickerType.JobSearch);
        }

        private Customers.CustomerPickerParam GetCustomerSearchParams(string searchText)
        {
            // Same shape as the job params but for customers, with the child's own search box and
            // add button hidden.
            return new Customers.CustomerPickerParam(async () => await _pickerHelper.GetCustomerItems(true, PickerType.CustomerSearch),
                selectedCustomer => _viewParams.CustomerSelected(selectedCustomer.Customer),
                s => _oldSearchText = s,
                async () =>
                {
                    await _synchronizer.SyncCustomers();
                    return true;
                },
                showSearch: false, showAddButton: false,
                initialSearchText: searchText, pickerType: PickerType.CustomerSearch);
        }

        #endregion Private methods
    }
}
