/*
 * Shows a searchable, pull-to-refresh list of job items with a floating add button, and turns each
 * user action into a push on a subject that is exposed as an observable. Outside callers drive the
 * screen through the Set, Show, Hide and Push methods. Dependencies are injected in OnCreateView,
 * and OnViewReady then finds and wires the views, so the view fields are null until it has run.
 * Most update methods post their work to the UI thread through Activity, and do nothing when
 * Activity is null.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using VelraNia.Mobile.UI.TimeTracking.JobPicker;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.UI.TimeTracking.Models;
using System.Reactive.Subjects;
using VelraNia.Mobile.Views;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.UI.TimeTracking.JobAndTask;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.FloatingActionButton;
using Android.Widget;
using VelraNia.Mobile.Services;
using Android.Runtime;
using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.App;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Extensions;
using Android.Graphics;
using Android.Graphics.Drawables;
using VelraNia.Mobile.Droid.Features.TimeTracking.JobAdd;
using VelraNia.Mobile.Droid.Fragments;
using Android.OS;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.TimeTracking;
using VelraNia.Mobile.Droid.Navigation;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace VelraNia.Mobile.Droid.Features.JobPicker
{
    public class JobPickerFragment : DrivenFragment, IJobPickerView, SwipeRefreshLayout.IOnRefreshListener, SearchView.IOnQueryTextListener
    {
        /// <summary>
        /// This subject is handed to the adapter, so row taps reach ItemSelected through it; the
        /// fragment itself never pushes to it.
        /// </summary>
        private readonly Subject<JobPickerItem> _jobSelectedSub = new Subject<JobPickerItem>();
        /// <summary>
        /// The fragment pushes itself as the payload, so subscribers get only a signal that the
        /// button was tapped.
        /// </summary>
        private readonly Subject<object> _addbuttonTapSub = new Subject<object>();
        private readonly Subject<string> _searchTextSub = new Subject<string>();
        private readonly Subject<object> _dataRefreshSub = new Subject<object>();
        private readonly Subject<bool> _dataChangedSub = new Subject<bool>();

        private JobPickerRecyclerAdapter _recyclerAdapter;
        private SwipeRefreshLayout _refreshLayout;
        private FloatingActionButton _fab;
        private ProgressBar _progressBar;
        private SearchView _searchView;
        private LinearLayout _searchViewContainer;
        private TextView _searchResultsLabel;

        /// <summary>
        /// Typed as IObservable so callers see only the subscribe side of each subject.
        /// </summary>
        public IObservable<object> AddButtonTapped { get { return _addbuttonTapSub; } }

        public IObservable<JobPickerItem> ItemSelected { get { return _jobSelectedSub; } }

        public IObservable<string> SearchTextChanged { get { return _searchTextSub; } }

        public IObservable<object> DataRefreshed { get { return _dataRefreshSub; } }

        public IObservable<bool> DataChanged { get { return _dataChangedSub; } }

        /// <summary>
        /// This and the other injected properties are filled by ServiceInjector.InjectProperties in
        /// OnCreateView and are null before that call.
        /// </summary>
        [Inject]
        IReportingService _reportingService { get; set; }

        [Inject]
        INetworkStatus _networkStatus { get; set; }

        [Inject]
        IViewFactory _viewFactory { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Must run before OnViewReady, because building the adapter needs _reportingService
            // and PushAddJobView needs _networkStatus and _viewFactory.
            ServiceInjector.InjectProperties(this);
            // attachToRoot is false because the fragment's container attaches the returned view
            // itself.
            return inflater.Inflate(Resource.Layout.fragment_job_picker, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            var jobsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.jobPicker_recyclerView);
            // The adapter shares _jobSelectedSub, which is how a tapped row becomes an
            // ItemSelected event.
            _recyclerAdapter = new JobPickerRecyclerAdapter(_jobSelectedSub, _reportingService);
            jobsRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            jobsRecyclerView.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
            jobsRecyclerView.SetAdapter(_recyclerAdapter);

            _refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.jobPicker_swipeRefreshLayout);
            _refreshLayout.SetOnRefreshListener(this);
            _fab = view.FindViewById<FloatingActionButton>(Resource.Id.jobPicker_fab);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.jobPicker_progressBar);
            _searchView = view.FindViewById<SearchView>(Resource.Id.jobPicker_searchView);
            _searchView.QueryHint = LocalizedStrings.SearchJobsDotDotDot;
            _searchView.SetOnQueryTextListener(this);
            // Keeps the search field expanded; the ClearFocus that follows stops it from taking
            // focus and raising the keyboard when the screen opens.
            _searchView.SetIconifiedByDefault(false);
            _searchView.ClearFocus();
            _searchViewContainer = view.FindViewById<LinearLayout>(Resource.Id.jobPicker_searchViewContainer);
            _searchResultsLabel = view.FindViewById<TextView>(Resource.Id.searchResultsLabel);
            // The button only emits a tap event; navigation to the add screen happens only when
            // PushAddJobView is called.
            _fab.SetOnClickListener(new OnClickListener((v) =>
            {
                _addbuttonTapSub.OnNext(this);
            }));
        }

        public override void OnPause()
        {
            // The keyboard is dismissed before pausing so it does not stay open over the next
            // screen.
            _searchView.DismissKeyboard(Activity);
            base.OnPause();
        }

        public void PopView()
        {
            NavigationHelper.Pop(1);
        }

        public void SetData(IEnumerable<JobPickerItem> jobModels, PickerType pickerType)
        {
            // The async lambda awaits the adapter's SetData, and only then calls
            // NotifyDataSetChanged, so the rows redraw from the replaced data.
            Activity?.RunOnUiThread(async () =>
            {
                await _recyclerAdapter.SetData(jobModels);
                _recyclerAdapter.NotifyDataSetChanged();
            });
        }

        public void ShowAddButton(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                if (show)
                {
                    _fab.FadeIn();
                }
                else
                {
                    _fab.Hide();
                }
            });
        }

        public void StopRefreshing()
        {
            Activity?.RunOnUiThread(() =>
            {
                // Ends the spinner that the swipe gesture started; it keeps spinning after
                // OnRefresh until this runs.
                _refreshLayout.Refreshing = false;
            });
        }

        public void HideLoading()
        {
            Activity?.RunOnUiThread(() =>
            {
                _progressBar.Visibility = ViewStates.Gone;
            });
        }

        public void ShowLoading(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                _progressBar.Visibility = ViewStates.Visible;
            });
        }

        public void ShowWarning(string body, string title, string actionString)
        {
            Activity?.RunOnUiThread(() =>
            {
                // SimpleAlert takes title before body, the reverse of this method's parameter
                // order.
                Dialogs.SimpleAlert(Context, title, body, actionString).Show();
            });
        }

        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }

        /// <summary>
        /// SwipeRefreshLayout calls this when the user pulls down.
        /// </summary>
        public void OnRefresh() => _dataRefreshSub.OnNext(this);

        public void PushAddJobView()
        {
            // When offline, the user gets a short toast through OnError and no navigation happens.
            if (!_networkStatus.GetInternetReachability())
            {
                OnError(LocalizedStrings.CannotAddJobWhileOffline);
                return;
            }

            var vParam = new JobTaskAddViewParam(null);
            // The factory's view is cast to IView and then to JobAddFragment with as, so any other
            // view type yields null here.
            var addJobView = ((IView)_viewFactory.GetView<IJobAddView>(vParam)) as JobAddFragment;
            NavigationHelper.Push(addJobView, "add_job", LocalizedStrings.NewJob, null, true);
        }

        public void SetSearchResultsLabelText(string text, bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                _searchResultsLabel.Text = text;
                // Gone rather than Invisible, so a hidden label gives up its space in the layout.
                _searchResultsLabel.Visibility = show ? ViewStates.Visible : ViewStates.Gone;
            });
        }


        //
        // Extended from SearchView.OnQueryTextListener
        #region SearchView.OnQueryTextListener

        /*
         * Only being used to capture text changes via what happens when the user clears the text box
         * but NOT to be used for user submitting a search
         */
        bool SearchView.IOnQueryTextListener.OnQueryTextChange(string newText)
        {
            // Fires on every edit, clearing the box included, so subscribers receive an empty
            // string when the query is cleared; returning true marks the change as handled, while
            // the submit handler below returns false and leaves submits to SearchView.
            _searchTextSub.OnNext(newText);
            return true;
        }

        /// <inheritdoc />
        bool SearchView.IOnQueryTextListener.OnQueryTextSubmit(string newText) => false;
        #endregion


        /// <summary>
        /// Despite its name this sets visibility rather than reporting it, and the argument
        /// defaults to true.
        /// </summary>
        public void IsEmbeddedSearchBarVisible(bool isEmbeddedSearchBarVisible = true)
        {
            if (isEmbeddedSearchBarVisible)
            {
                _searchViewContainer.Visibility = ViewStates.Visible;
                _searchView.Visibility = ViewStates.Visible;
            }
            else
            {
                _searchViewContainer.Visibility = ViewStates.Gone;
                _searchView.Visibility = ViewStates.Gone;
                // Only the hide branch requests an options menu; showing the bar again does not
                // turn it off.
                HasOptionsMenu = true;
            }
        }
    }
}
