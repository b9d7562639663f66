using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.TimeTracking;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Customers.AddEditCustomers;
using VelraNia.Mobile.UI.JobAndCustomerSearch;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.TimeTracking;
using VelraNia.Mobile.UI.TimeTracking.JobAndTask;
using Fragment = AndroidX.Fragment.App.Fragment;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace VelraNia.Mobile.Droid.Features.JobAndCustomerSearch
{
    /// <summary>
    /// Search screen for jobs and customers. User input is exposed as observables for the
    /// presenter, and the presenter drives the view back through the IJobCustomerSearchView
    /// methods, each marshalled to the UI thread.
    /// </summary>
    public class JobCustomerSearchFragment : DrivenFragment, IJobCustomerSearchView, SearchView.IOnQueryTextListener, SwipeRefreshLayout.IOnRefreshListener
    {
        private readonly Subject<string> _searchTextSub = new Subject<string>();
        private readonly Subject<object> _dataRefreshedSub = new Subject<object>();
        private readonly Subject<JobCustomerSearchItem> _itemSelectedSub = new Subject<JobCustomerSearchItem>();
        private readonly Subject<(PickerDataItemType itemType, string searchTerm)> _viewMoreTappedSub = new Subject<(PickerDataItemType itemType, string searchTerm)>();

        private JobCustomerSearchRecyclerAdapter _adapter;
        private SwipeRefreshLayout _refreshLayout;
        private SearchView _searchView;
        private TextView _searchResultsLabel;
        private ProgressBar _progressBar;
        /// <summary>
        /// Holds the latest query so that ViewMoreTapped can send the item type together with the
        /// text currently typed. Null is stored as empty.
        /// </summary>
        private string _searchText = string.Empty;

        public IObservable<object> DataRefreshed => _dataRefreshedSub;
        public IObservable<string> SearchTextChanged => _searchTextSub;
        public IObservable<JobCustomerSearchItem> ItemSelected => _itemSelectedSub;
        public IObservable<(PickerDataItemType itemType, string searchTerm)> ViewMoreTapped => _viewMoreTappedSub;

        [Inject] private IReportingService _reportingService { get; set; }
        [Inject] private IViewFactory _viewFactory { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            this.InjectProperties();
            return inflater.Inflate(Resource.Layout.fragment_job_customer_search, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            _searchView = view.FindViewById<SearchView>(Resource.Id.search_view);
            _searchView.QueryHint = LocalizedStrings.SearchForJobsOrCustomers;
            _searchView.SetIconifiedByDefault(false);
            _searchView.SetOnQueryTextListener(this);

            _searchResultsLabel = view.FindViewById<TextView>(Resource.Id.searchResultsLabel);

            // The adapter pushes taps straight into _itemSelectedSub. The add actions bypass the
            // presenter and navigate directly.
            _adapter = new JobCustomerSearchRecyclerAdapter(_itemSelectedSub, _reportingService)
            {
                ViewMoreTapped = itemType => _viewMoreTappedSub.OnNext((itemType, _searchText)),
                AddJobTapped = () => PushView(_viewFactory.GetView<IJobAddView>(new JobTaskAddViewParam()) as Fragment, "add_job", LocalizedStrings.NewJob),
                AddCustomerTapped = () => PushView(_viewFactory.GetView<IAddEditCustomerView>(new AddEditCustomerViewParam(null)) as Fragment, "add_edit_customer", LocalizedStrings.NewCustomer)
            };

            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            recyclerView.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
            recyclerView.SetAdapter(_adapter);

            _refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.refresh_layout);
            _refreshLayout.SetOnRefreshListener(this);

            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progress_bar);
        }

        /// <summary>
        /// The keyboard is dismissed before base.OnStop while the search view is still attached to
        /// the activity.
        /// </summary>
        public override void OnStop()
        {
            _searchView.DismissKeyboard(Activity);
            base.OnStop();
        }

        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }

        private void PushView(Fragment view, string tag, string title)
        {
            NavigationHelper.Push(view, tag, title);
        }

        public void SetData(IEnumerable<JobCustomerSearchItem> data, PickerType pickerType)
        {
            // The data is set and awaited before NotifyDataSetChanged, so the list redraws only
            // after the adapter holds the new items. The pickerType argument is not used here.
            Activity?.RunOnUiThread(async () =>
            {
                await _adapter.SetData(data);
                _adapter.NotifyDataSetChanged();
            });
        }

        public void PopView()
        {
            NavigationHelper.Pop();
        }

        public void ShowLoading(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                _progressBar.Visibility = ViewStates.Visible;
            });
        }

        public void HideLoading()
        {
            Activity?.RunOnUiThread(() =>
            {
                _progressBar.Visibility = ViewStates.Gone;
            });
        }

        public void StopRefreshing()
        {
            Activity?.RunOnUiThread(() =>
            {
                _refreshLayout.Refreshing = false;
            });
        }

        public void SetSearchResultsLabelText(string text, bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                _searchResultsLabel.Text = text;
                _searchResultsLabel.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        public bool OnQueryTextChange(string newText)
        {
            // The field is normalised, but SearchTextChanged receives newText unchanged, so
            // subscribers may see null.
            _searchText = newText ?? string.Empty;
            _searchTextSub.OnNext(newText);
            // Returning true marks the change as handled. Searching is driven by every keystroke,
            // not by submit.
            return true;
        }

        public bool OnQueryTextSubmit(string newText)
        {
            // Returning false leaves submit to the SearchView's default handling. No search is
            // triggered here.
            return false;
        }

        public void OnRefresh()
        {
            // The spinner stays visible until the presenter calls StopRefreshing.
            _dataRefreshedSub.OnNext(this);
        }
    }

    /// <summary>
    /// Fixes the picker type to JobAndCustomerSearch. Item taps go to the subject passed in.
    /// </summary>
    internal class JobCustomerSearchRecyclerAdapter : PickerAdapterBase<JobCustomerSearchItem>
    {
        public JobCustomerSearchRecyclerAdapter(Subject<JobCustomerSearchItem> itemTappedSub, IReportingService reporting)
            : base(itemTappedSub, reporting, PickerType.JobAndCustomerSearch)
        {
        }
    }
}
