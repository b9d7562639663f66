using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Features.TimeTracking;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Invoices;
using VelraNia.Mobile.UI.Invoices.InvoiceSearch;
using VelraNia.Mobile.UI.Pickers;
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace VelraNia.Mobile.Droid.Features.Invoices
{
    /// <summary>
    /// Invoice picker. The presenter chooses whether the embedded search bar shows and which of two
    /// lists is visible.
    /// </summary>
    public class InvoiceSearchIndexFragment : DrivenFragment, IInvoicePickerView, SearchView.IOnQueryTextListener, SwipeRefreshLayout.IOnRefreshListener
    {
        private readonly Subject<string> _searchTextSub = new Subject<string>();
        private readonly Subject<object> _cancelTapSub = new Subject<object>();
        private readonly Subject<object> _invoicesRefreshedSub = new Subject<object>();
        private readonly Subject<InvoicePickerItem> _invoiceSelectedSub = new Subject<InvoicePickerItem>();

        private ProgressBar _progressBar;
        private InvoiceSearchRecyclerAdapter _recyclerAdapter;
        private SwipeRefreshLayout _refreshLayout;
        private LinearLayout _embeddedSearchViewContainer;
        private SearchView _embeddedSearchView;
        private TextView _searchResultsLabel;

        /// <summary>
        /// Refreshable list
        /// </summary>
        private RecyclerView _recyclerView;

        /// <summary>
        /// Not refreshable list
        /// </summary>
        private RecyclerView _recyclerViewWithoutRefreshControl;

        public IObservable<object> DataRefreshed => _invoicesRefreshedSub;
        public IObservable<string> SearchTextChanged => _searchTextSub;
        public IObservable<InvoicePickerItem> ItemSelected => _invoiceSelectedSub;
        public IObservable<object> CancelTapped => _cancelTapSub;

        [Inject] private IReportingService _reportingService { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            this.InjectProperties();
            return inflater.Inflate(Resource.Layout.fragment_invoice_search, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            _embeddedSearchView = view.FindViewById<SearchView>(Resource.Id.embeddedSearchView);
            _embeddedSearchViewContainer = view.FindViewById<LinearLayout>(Resource.Id.embeddedSearchViewContainer);
            _searchResultsLabel = view.FindViewById<TextView>(Resource.Id.searchResultsLabel);

            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.refreshableList);
            _recyclerViewWithoutRefreshControl = view.FindViewById<RecyclerView>(Resource.Id.nonRefreshableList);
            // Built here with PickerType.Invoice, so the pickerType passed to SetData is never
            // used.
            _recyclerAdapter = new InvoiceSearchRecyclerAdapter(_invoiceSelectedSub, _reportingService);

            _recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            _recyclerView.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
            _recyclerView.SetAdapter(_recyclerAdapter);

            _recyclerViewWithoutRefreshControl.SetLayoutManager(new LinearLayoutManager(Context));
            _recyclerViewWithoutRefreshControl.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
            // Both lists share one adapter, so they always show the same items.
            // IsSwipeRefreshLayout decides which one is visible.
            _recyclerViewWithoutRefreshControl.SetAdapter(_recyclerAdapter);

            _refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.refreshLayout);
            _refreshLayout.SetOnRefreshListener(this);

            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progress);
        }

        public override void OnStop()
        {
            // Hides the keyboard so it does not stay open once the screen stops.
            DismissKeyboard();
            base.OnStop();
        }

        public void DismissKeyboard()
        {
            _embeddedSearchView.DismissKeyboard(Activity);
        }

        public override void OnError(string message)
        {
            ((Activity)Activity)?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }

        public bool OnQueryTextChange(string newText)
        {
            // Every change is forwarded, including an empty string. Returning true marks it
            // handled.
            _searchTextSub.OnNext(newText);
            return true;
        }

        public bool OnQueryTextSubmit(string newText)
        {
            return false;
        }

        public void OnRefresh()
        {
            // Only a signal; subscribers receive this fragment as the payload.
            _invoicesRefreshedSub.OnNext(this);
        }

        public void PopView()
        {
            // Returns to the root of the stack, not just one level back.
            Navigation.NavigationHelper.PopToRoot();
        }

        /// <summary>
        /// Always reports true without doing anything.
        /// </summary>
        public bool RefreshData()
        {
            return true;
        }

        /// <summary>
        /// Always reports true; the record is ignored.
        /// </summary>
        public bool SelectElement(object record)
        {
            return true;
        }

        public void SetData(IEnumerable<InvoicePickerItem> data, PickerType pickerType)
        {
            ((Activity)Activity)?.RunOnUiThread(async () =>
            {
                // For null or empty data the label is shown here, but this method never hides it.
                // Hiding is left to SetSearchResultsLabelText.
                if (data.IsNullOrEmpty())
                {
                    _searchResultsLabel.Visibility = ViewStates.Visible;
                    _searchResultsLabel.Text = LocalizedStrings.NoMatchingInvoices;
                }

                await _recyclerAdapter.SetData(data);
                // Redraws the whole list once the adapter holds the new items.
                _recyclerAdapter.NotifyDataSetChanged();
            });
        }

        public void SetSearchResultsLabelText(string text, bool show)
        {
            ((Activity)Activity)?.RunOnUiThread(() =>
            {
                _searchResultsLabel.Text = text;
                _searchResultsLabel.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        public void ShowLoading(string message)
        {
            ((Activity)Activity)?.RunOnUiThread(() =>
            {
                // The message is ignored; only the progress bar is shown.
                _progressBar.Visibility = ViewStates.Visible;
            });
        }

        public void HideLoading()
        {
            ((Activity)Activity)?.RunOnUiThread(() =>
            {
                _progressBar.Visibility = ViewStates.Gone;
            });
        }

        public void StopRefreshing()
        {
            ((Activity)Activity)?.RunOnUiThread(() =>
            {
                _refreshLayout.Refreshing = false;
            });
        }

        /// <summary>
        /// The hint and query listener are set only on the visible path. Search text reaches
        /// SearchTextChanged only after a call with true.
        /// </summary>
        public void IsEmbeddedSearchBarVisible(bool isEmbeddedSearchBarVisible)
        {
            if (isEmbeddedSearchBarVisible)
            {
                _embeddedSearchViewContainer.Visibility = ViewStates.Visible;
                _embeddedSearchView.Visibility = ViewStates.Visible;
                _embeddedSearchView.QueryHint = LocalizedStrings.Invoices;
                _embeddedSearchView.SetIconifiedByDefault(false);
                _embeddedSearchView.SetOnQueryTextListener(this);
            }
            else
            {
                _embeddedSearchViewContainer.Visibility = ViewStates.Gone;
                _embeddedSearchView.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// With false, the refreshable list and its SwipeRefreshLayout are gone, so pull-to-refresh
        /// cannot fire OnRefresh.
        /// </summary>
        public void IsSwipeRefreshLayout(bool isSwipeRefreshLayout = true)
        {
            if (isSwipeRefreshLayout)
            {
                _recyclerViewWithoutRefreshControl.Visibility = ViewStates.Gone;
                _refreshLayout.Visibility = ViewStates.Visible;
                _recyclerView.Visibility = ViewStates.Visible;
            }
            else
            {
                _recyclerViewWithoutRefreshControl.Visibility = ViewStates.Visible;
                _refreshLayout.Visibility = ViewStates.Gone;
                _recyclerView.Visibility = ViewStates.Gone;
            }
        }
    }

    internal class InvoiceSearchRecyclerAdapter : PickerAdapterBase<InvoicePickerItem>
    {
        public InvoiceSearchRecyclerAdapter(Subject<InvoicePickerItem> invoiceTappedSub, IReportingService reporting)
            : base(invoiceTappedSub, reporting, PickerType.Invoice)
        {
        }
    }
}
