/*
 * Shows a searchable, pull-to-refresh list of jobs and turns user input into Rx streams for
 * whatever drives the IJobSearchIndexView contract. Typing in the toolbar search box emits on
 * SearchTextChanged, pulling to refresh emits on DataRefreshed, and taps in the adapter emit on
 * JobSelected. The driver pushes results back through SetData and the loading, refresh and warning
 * calls, each posted to the UI thread. Setup runs in order: OnCreateView injects services,
 * OnViewReady (called by the base fragment) builds the list, and OnCreateOptionsMenu then wires
 * the search box, which relies on the list already existing. The soft keyboard is dismissed when
 * the fragment stops and whenever the list scrolls vertically.
 */
using System;
using System.Reactive.Subjects;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using VelraNia.Mobile;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.TimeTracking;
using VelraNia.Mobile.UI.TimeTracking.JobDetails;
using VelraNia.Mobile.UI.TimeTracking.JobSearch;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Support.Droid.Features.JobDetails;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace VelraNia.Support.Droid.Features.JobSearch
{
    public class JobSearchIndexFragment : DrivenFragment, IJobSearchIndexView, SearchView.IOnQueryTextListener, SearchView.IOnCloseListener, SwipeRefreshLayout.IOnRefreshListener
    {
        private const string SearchHint = "Search Jobs";

        private ProgressBar _progressBar;
        private RecyclerView _recyclerView;

        private JobSearchRecyclerAdapter _recyclerAdapter;
        private SwipeRefreshLayout _refreshLayout;
        private SearchView _searchView;

        /// <summary>
        /// Private subjects behind the public observables below, so subscribers only get the
        /// read-only side; _jobSelectedSub is handed to the adapter, which reports row taps on it.
        /// </summary>
        private readonly Subject<string> _searchTextSub = new Subject<string>();
        private readonly Subject<object> _cancelTapSub = new Subject<object>();
        private readonly Subject<Job> _jobSelectedSub = new Subject<Job>();
        private readonly Subject<object> _jobsRefreshedSub = new Subject<object>();
        private readonly Subject<bool> _dataChangedSub = new Subject<bool>();

        public IObservable<string> SearchTextChanged => _searchTextSub;
        public IObservable<object> CancelTapped => _cancelTapSub;
        public IObservable<Job> JobSelected => _jobSelectedSub;
        public IObservable<object> DataRefreshed => _jobsRefreshedSub;
        public IObservable<bool> DataChanged => _dataChangedSub;

        [InjectAttribute]
        private IActivityNavigation Navigation { get; set; }

        [InjectAttribute]
        private ReportingService Reporting { get; set; }

        [InjectAttribute]
        private IViewFactory ViewFactory { get; set; }

        /// <summary>
        /// Injection happens here because Android calls OnCreateView before OnViewCreated, and
        /// OnViewReady needs the injected Reporting to build the adapter.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Do DI injection on this fragment
            ServiceInjector.InjectProperties(this);

            // Without this flag Android never calls OnCreateOptionsMenu, so the search box would
            // never be wired.
            HasOptionsMenu = true;
            return inflater.Inflate(Resource.Layout.fragment_jobsearch_index, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.jobsearch_index_recyclerview);
            _recyclerAdapter = new JobSearchRecyclerAdapter(_jobSelectedSub, Reporting);
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            _recyclerView.SetAdapter(_recyclerAdapter);

            _refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.jobsearch_index_swipe_container);
            _refreshLayout.SetOnRefreshListener(this);

            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.jobsearch_progress_bar);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.toolbar_search, menu);

            // The action view is null-checked and type-tested; if the menu has no SearchView, none
            // of the search wiring, close-button toggling or scroll listener is set up.
            var searchMenuItem = menu.FindItem(Resource.Id.toolbar_searchview)?.ActionView;
            if (searchMenuItem is SearchView searchView)
            {
                _searchView = searchView;
                // Expanding the view and keeping it expanded shows the text field at once instead
                // of a search icon, and RequestFocus puts the cursor in it.
                searchView.Iconified = false;
                searchView.SetIconifiedByDefault(false);
                searchView.RequestFocus();
                searchView.QueryHint = SearchHint;
                searchView.SetOnQueryTextListener(this);
                searchView.SetOnCloseListener(this);
                // The clear button starts hidden and is shown only once OnQueryTextChange sees
                // non-empty text.
                ToggleSearchViewCloseButton(ViewStates.Gone);

                // Hides the magnifier icon inside the expanded field and drops its drawable.
                var magView = searchView.FindViewById<AppCompatImageView>(Resource.Id.search_mag_icon);
                magView.Visibility = ViewStates.Gone;
                magView.SetImageDrawable(null);

                // Needs OnViewReady to have run first, since _recyclerView is assigned there.
                _recyclerView.AddOnScrollListener(new JobSearchScrollRecyclerView(Activity, searchView));
            }

            // An empty title leaves the toolbar to the search box.
            var actionBar = (Activity as AppCompatActivity)?.SupportActionBar;
            actionBar.Title = string.Empty;
            actionBar.Show();
        }

        /// <summary>
        /// Requires _searchView, so it can only be called after OnCreateOptionsMenu has found a
        /// SearchView.
        /// </summary>
        private void ToggleSearchViewCloseButton(ViewStates viewStates)
        {
            var closeButton = _searchView.FindViewById<AppCompatImageView>(Resource.Id.search_close_btn);
            closeButton.Visibility = viewStates;
        }

        public override void OnStop()
        {
            // The null-conditionals in DismissKeyboard make this a no-op when the activity or
            // search box is gone.
            DismissKeyboard();
            base.OnStop();
        }

        public override void OnError(string message)
        {
            // Posted to the UI thread so it can be called from any thread; with a null Activity
            // the message is dropped.
            Activity?.RunOnUiThread(() => Toast.MakeText(Context, message, ToastLength.Short).Show());
        }

        bool SearchView.IOnQueryTextListener.OnQueryTextChange(string newText)
        {
            // Every change is forwarded, including clearing: typing "ab" emits "a" then "ab", and
            // deleting back to nothing emits an empty string that also hides the clear button.
            _searchTextSub.OnNext(newText);
            ToggleSearchViewCloseButton(string.IsNullOrEmpty(newText) ? ViewStates.Gone : ViewStates.Visible);
            return true;
        }

        /// <summary>
        /// Returning false leaves submit to SearchView's default handling; searching is driven by
        /// text changes alone.
        /// </summary>
        bool SearchView.IOnQueryTextListener.OnQueryTextSubmit(string newText)
        {
            return false;
        }

        /// <summary>
        /// Returning true tells SearchView the close was handled, suppressing its default
        /// clear-and-collapse behaviour.
        /// </summary>
        bool SearchView.IOnCloseListener.OnClose()
        {
            return true;
        }

        void IJobAndTaskView.SetData<T>(System.Collections.Generic.IEnumerable<T> jobModels)
        {
            // Loads the adapter on the UI thread and redraws only after its asynchronous SetData
            // completes, so the redraw reflects the new list.
            Activity?.RunOnUiThread(async () =>
            {
                await _recyclerAdapter.SetData(jobModels);
                _recyclerAdapter.NotifyDataSetChanged();
            });
        }

        public void PushJobDetailsView(JobDetailsViewParams paramz)
        {
            // The factory result is cast to the concrete fragment because Navigation.Push takes a
            // Fragment; it is pushed with tag job_details and an empty title.
            var view = ViewFactory.GetView<IJobDetailsIndexView>(paramz) as JobDetailsIndexFragment;
            Navigation.Push(view, "job_details", "");
        }

        public void ShowLoading(string message)
        {
            Activity?.RunOnUiThread(() => _progressBar.Visibility = ViewStates.Visible);
        }

        public void HideLoading()
        {
            Activity?.RunOnUiThread(() => _progressBar.Visibility = ViewStates.Gone);
        }

        public void StopRefreshing()
        {
            Activity?.RunOnUiThread(() => _refreshLayout.Refreshing = false);
        }

        public void ShowWarning(string body, string title, string actionString)
        {
            Activity?.RunOnUiThread(() => Dialogs.SimpleAlert(Context, title, body, actionString).Show());
        }

        public void PopView()
        {
            // Returns all the way to the navigation root rather than one screen back.
            Navigation.PopToRoot();
        }

        /// <summary>
        /// The payload is the fragment itself; the emission serves only as a refresh signal.
        /// </summary>
        void SwipeRefreshLayout.IOnRefreshListener.OnRefresh() => _jobsRefreshedSub.OnNext(this);

        private void DismissKeyboard()
        {
            (Activity?.Application?.GetSystemService(Context.InputMethodService) as InputMethodManager)?.HideSoftInputFromWindow(_searchView?.WindowToken, 0);
        }
    }

    /// <summary>
    /// Scroll listener that hides the soft keyboard, using the search box's window token, whenever
    /// the list moves vertically.
    /// </summary>
    public class JobSearchScrollRecyclerView : RecyclerView.OnScrollListener
    {
        private Android.App.Activity _activity;
        private SearchView _searchView;

        public JobSearchScrollRecyclerView(Android.App.Activity activity, SearchView searchView)
        {
            _activity = activity;
            _searchView = searchView;
        }

        public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
        {
            // Only vertical motion counts: a call with dy 0, as from a horizontal-only scroll or a
            // layout pass, leaves the keyboard up.
            if (dy != 0)
            {
                (_activity?.Application?.GetSystemService(Context.InputMethodService) as InputMethodManager)?.HideSoftInputFromWindow(_searchView?.WindowToken, 0);
            }

            base.OnScrolled(recyclerView, dx, dy);
        }
    }
}
