using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.FloatingActionButton;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.TimeTracking;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Customers.AddEditCustomers;
using VelraNia.Mobile.UI.Pickers;
using Fragment = AndroidX.Fragment.App.Fragment;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace VelraNia.Mobile.Droid.Features.Customer
{
    /// <summary>
    /// Picker screen for customers. User input goes out through the subjects below, and the
    /// presenter drives the view through the ICustomerPickerView methods, most of which post to the
    /// UI thread.
    /// </summary>
    public class CustomerPickerFragment : DrivenFragment, ICustomerPickerView, SearchView.IOnQueryTextListener, SwipeRefreshLayout.IOnRefreshListener
    {
        private readonly Subject<string> _searchTextSub = new Subject<string>();
        private readonly Subject<object> _dataRefreshedSub = new Subject<object>();
        private readonly Subject<CustomerPickerItem> _customerSelectedSub = new Subject<CustomerPickerItem>();

        private RecyclerView _recyclerView;
        private CustomerPickerRecyclerAdapter _adapter;
        private SwipeRefreshLayout _refreshLayout;
        private SearchView _searchView;
        private TextView _searchResultsLabel;
        private ProgressBar _progressBar;
        private FloatingActionButton _addBtnFab;

        public IObservable<object> DataRefreshed => _dataRefreshedSub;
        public IObservable<string> SearchTextChanged => _searchTextSub;
        public IObservable<CustomerPickerItem> ItemSelected => _customerSelectedSub;

        [Inject] private IReportingService _reportingService { get; set; }
        [Inject] private IViewFactory _viewFactory { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Injection must run before SetData or the add button use _reportingService or
            // _viewFactory.
            this.InjectProperties();
            return inflater.Inflate(Resource.Layout.fragment_customer_picker, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            _recyclerView.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));

            _searchView = view.FindViewById<SearchView>(Resource.Id.search_view);
            _searchView.QueryHint = LocalizedStrings.Customers;
            _searchView.SetIconifiedByDefault(false);
            _searchView.SetOnQueryTextListener(this);

            _searchResultsLabel = view.FindViewById<TextView>(Resource.Id.searchResultsLabel);

            _refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.refresh_layout);
            _refreshLayout.SetOnRefreshListener(this);

            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progress_bar);

            _addBtnFab = view.FindViewById<FloatingActionButton>(Resource.Id.add_btn);
            // Stays hidden until the presenter calls ShowAddCustomerButton(true).
            _addBtnFab.Visibility = ViewStates.Gone;
            _addBtnFab.SetOnClickListener(new OnClickListener(v => PushAddCustomerView()));
        }

        public override void OnStop()
        {
            // Hides the keyboard so it does not stay open once the screen stops.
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

        public void SetData(IEnumerable<CustomerPickerItem> data, PickerType pickerType)
        {
            // Nothing is applied while the fragment has no activity. The lambda is async, so this
            // method returns before the data is in the adapter.
            Activity?.RunOnUiThread(async () =>
            {
                // The adapter is built on the first SetData only, because the picker type arrives
                // with the data. Later calls reuse it and ignore a different pickerType.
                if (_adapter == null)
                {
                    _adapter = new CustomerPickerRecyclerAdapter(_customerSelectedSub, _reportingService, pickerType)
                    {
                        AddCustomerTapped = PushAddCustomerView
                    };
                    _recyclerView.SetAdapter(_adapter);
                }

                await _adapter.SetData(data);
                // Redraws the whole list only after the adapter holds the new items.
                _adapter.NotifyDataSetChanged();
            });
        }

        public void ShowAddCustomerButton(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                _addBtnFab.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        public void ShowSearch(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                _searchView.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        public void PopView()
        {
            NavigationHelper.Pop();
        }

        public void ShowLoading(string message)
        {
            // The message is not shown; only the progress bar appears.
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
            _searchTextSub.OnNext(newText);
            // Every change is forwarded, including clearing to an empty string. Returning true
            // marks it handled.
            return true;
        }

        public bool OnQueryTextSubmit(string newText)
        {
            // The text already went out through OnQueryTextChange. Returning false leaves submit
            // to the SearchView's default handling.
            return false;
        }

        public void OnRefresh()
        {
            // Only a signal; subscribers get this fragment as the payload.
            _dataRefreshedSub.OnNext(this);
        }

        private void PushAddCustomerView()
        {
            // The param carries null, so the pushed view gets no existing customer.
            var view = _viewFactory.GetView<IAddEditCustomerView>(new AddEditCustomerViewParam(null)) as Fragment;
            NavigationHelper.Push(view, "add_edit_customer", LocalizedStrings.NewCustomer);
        }
    }

    internal class CustomerPickerRecyclerAdapter : PickerAdapterBase<CustomerPickerItem>
    {
        public CustomerPickerRecyclerAdapter(Subject<CustomerPickerItem> customerTappedSub, IReportingService reporting, PickerType pickerType)
            : base(customerTappedSub, reporting, pickerType)
        {
        }
    }
}
