/*
 * Drives a combined job and customer search picker on top of the shared picker driver. When the
 * view appears, it subscribes to view-more and search-text events and loads the searchable job and
 * customer list if the cache is empty. It then sets three delegates on the parameters before the
 * base step runs. GetData loads recent items, SearchDelegate filters the cache and trims each
 * group, and DataRefreshed syncs and reloads the cache on change. All three share the cache, so a
 * search runs against the last list loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.Pickers;

namespace VelraNia.Mobile.UI.JobAndCustomerSearch
{
    public class JobCustomerSearchViewDriver : PickerViewDriverBase<IJobCustomerSearchView, JobCustomerSearchItem>
    {
        /// <summary>
        /// Per-group cap on search results; a group larger than this is cut to this many, followed
        /// by a label item for its section.
        /// </summary>
        private const int MaxJobCustomerSearchItems = 3;
        private IDisposable _viewMoreTapped;
        private IDisposable _searchTextChanged;
        /// <summary>
        /// Searchable jobs and customers from the picker helper. It is filled on first appearance,
        /// replaced on every GetData call, and replaced on refresh when sync reports changes.
        /// </summary>
        private IEnumerable<JobCustomerSearchItem> _jobCustomerSearchItems;
        private readonly JobCustomerSearchViewParam _viewParams;
        private readonly IPickerHelper _pickerHelper;
        private readonly ISynchronizer _synchronizer;

        public JobCustomerSearchViewDriver(IJobCustomerSearchView view, 
                                           IReportingService reportingService, 
                                           JobCustomerSearchViewParam viewParams, 
                                           INetworkStatus networkStatus, 
                                           IPickerHelper pickerHelper, 
                                           ISynchronizer synchronizer, 
                                           IPushObjectEventNotification pushObjectEventNotification)
            : base(view, 
                   reportingService, 
                   viewParams, 
                   networkStatus,
                   LocalizedStrings.LoadingJobsAndCustomers, 
                   LocalizedStrings.NoMatchingJobsOrCustomers,
                   pushObjectEventNotification)

        {
            _viewParams = viewParams;
            _pickerHelper = pickerHelper;
            _synchronizer = synchronizer;
        }

        protected override async Task OnViewAppearedAsync(IJobCustomerSearchView view)
        {
            // The loading indicator covers only the initial cache load; when the cache already has
            // items it is hidden straight away.
            view.ShowLoading(LocalizedStrings.LoadingDotDotDot);

            _viewMoreTapped?.Dispose();
            _viewMoreTapped = view.ViewMoreTapped.Subscribe(OnViewMoreTapped);

            _searchTextChanged?.Dispose();
            _searchTextChanged = view.SearchTextChanged.Subscribe(OnSearchTextChanged);

            // The cache is loaded here only when it is null or empty, so a reappearing view reuses
            // the earlier list.
            if (_jobCustomerSearchItems.IsNullOrEmpty())
            {
                _jobCustomerSearchItems = await _pickerHelper.GetJobsAndCustomersForSearch();
            }
            view?.HideLoading();

            // Besides returning recent items, this reloads the search cache, so each data load
            // also renews what searches run against. When the recent items hold no job or
            // customer, a search prompt label is shown, and the results are still returned.
            _viewParams.GetData = async () =>
            {
                _jobCustomerSearchItems = await _pickerHelper.GetJobsAndCustomersForSearch();
                
                var results = await _pickerHelper.GetRecentJobsAndCustomers();
                if (results.EmptyIfNull().Where(a => a.ItemType == PickerDataItemType.Job || a.ItemType == PickerDataItemType.Customer).IsNullOrEmpty())
                {
                    View?.SetSearchResultsLabelText(LocalizedStrings.SearchForJobsOrCustomers, true);
                }
                return results;
            };

            // Filters the cache with each item's IsMatch. If no job or customer matches, the raw
            // matches are returned with a no-match label. Otherwise jobs come first, then
            // customers, then at most one create button. E.g. 5 matching jobs and 2 customers give
            // 3 jobs, a Jobs label item, then the 2 customers.
            _viewParams.SearchDelegate = searchText =>
            {
                var searchResults = _jobCustomerSearchItems.Where(a => a.IsMatch(searchText));
                var finalResults = Enumerable.Empty<JobCustomerSearchItem>();

                if (searchResults.EmptyIfNull().Where(a => a.ItemType == PickerDataItemType.Job || a.ItemType == PickerDataItemType.Customer).IsNullOrEmpty())
                {
                    View?.SetSearchResultsLabelText(LocalizedStrings.NoMatchingJobsOrCustomers, true);
                    return searchResults;
                }
                
                var jobResults = searchResults.Where(a => a.ItemType == PickerDataItemType.Job); 
                var customerResults = searchResults.Where(a => a.ItemType == PickerDataItemType.Customer);
                // Only the first button item is kept, and it goes after both groups.
                var createButton = searchResults.FirstOrDefault(a => a.ItemType == PickerDataItemType.Button);

                if (!jobResults.IsNullOrEmpty())
                {
                    // Count() re-runs the deferred filter over the cache. The label item follows
                    // the first three entries of an oversized group.
                    if (jobResults.Count() > MaxJobCustomerSearchItems)
                    {
                        finalResults = finalResults.Concat(jobResults.Take(MaxJobCustomerSearchItems))
                                                   .Concat(new[]
                                                   {
                                                       new JobCustomerSearchItem(PickerSectionType.Jobs, PickerDataItemType.Label),
                                                   });
                    }
                    else
                    {
                        finalResults = finalResults.Concat(jobResults);
                    }
                }

                if (!customerResults.IsNullOrEmpty())
                {
                    if (customerResults.Count() > MaxJobCustomerSearchItems)
                    {
                        finalResults = finalResults.Concat(customerResults.Take(MaxJobCustomerSearchItems))
                                                   .Concat(new[]
                                                   {
                                                       new JobCustomerSearchItem(PickerSectionType.Customers, PickerDataItemType.Label),
                                                   });
                    }
                    else
                    {
                        finalResults = finalResults.Concat(customerResults);
                    }
                }

                if (createButton != null)
                {
                    finalResults = finalResults.Concat(new[] { createButton });
                }

                // The label is cleared once there are job or customer results to show.
                View?.SetSearchResultsLabelText(string.Empty, false);
                return finalResults;
            };

            // Syncs jobs and then customers, and rebuilds the search cache only if either reports
            // changes; it returns true either way.
            _viewParams.DataRefreshed = async () =>
            {
                var hasJobChanges = await _synchronizer.SyncJobs();
                var hasCustomerChanges = await _synchronizer.SyncCustomers();
                if (hasJobChanges || hasCustomerChanges)
                {
                    this._jobCustomerSearchItems = await this._pickerHelper.GetJobsAndCustomersForSearch();
                }

                return true;
            };

            // The base step runs last, after GetData, SearchDelegate and DataRefreshed have been
            // assigned.
            await base.OnViewAppearedAsync(view);
        }

        /// <summary>
        /// Releasing both subscriptions here pairs with the re-subscribe on each appearance, so the
        /// handlers are not attached twice.
        /// </summary>
        protected override void OnViewDisappeared(IJobCustomerSearchView view)
        {
            this._viewMoreTapped?.Dispose();
            this._viewMoreTapped = null;
            
            this._searchTextChanged?.Dispose();
            this._searchTextChanged = null;
            
            base.OnViewDisappeared(view);
        }

        /// <summary>
        /// Only null or empty text is handled. The search prompt is shown when the current data
        /// holds no job or customer; otherwise the label is hidden.
        /// </summary>
        private void OnSearchTextChanged(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                if (Data.EmptyIfNull().Where(a => a.ItemType == PickerDataItemType.Customer || a.ItemType == PickerDataItemType.Job).IsNullOrEmpty())
                {
                    View.SetSearchResultsLabelText(LocalizedStrings.SearchForJobsOrCustomers, true);
                }
                else
                {
                    View.SetSearchResultsLabelText(string.Empty, false);
                }
            }
        }

        /// <summary>
        /// Passes the item type and string from the view to the caller's callback; nothing happens
        /// when no callback is set.
        /// </summary>
        private void OnViewMoreTapped((PickerDataItemType, string) tuple)
        {
            _viewParams.ViewMoreCallback?.Invoke(tuple);
        }
    }
}
