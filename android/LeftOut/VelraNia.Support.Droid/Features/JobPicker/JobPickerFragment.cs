/*
 * Android fragment that shows a searchable, pull-to-refresh list of jobs and reports what the user
 * does through Rx observables. Job taps, search text, swipe refreshes, add-button taps and changes
 * from the add-job screen each flow through their own subject. Methods that change the UI update
 * the list, progress bar, add button and dialogs. Properties are injected in OnCreateView, before
 * OnViewReady builds the adapter, which needs Reporting. Each UI update goes through
 * Activity?.RunOnUiThread, so calls made while the fragment has no Activity do nothing.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views.InputMethods;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using VelraNia.Mobile;
using VelraNia.Mobile.Domain;
using VelraNia.Support.Droid.Common;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.TimeTracking;
using VelraNia.Support.Droid.Features.TimeTracking.JobAdd;
using Google.Android.Material.FloatingActionButton;
using VelraNia.Mobile.UI.TimeTracking.JobPicker;
using VelraNia.Mobile.Droid.Common;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace VelraNia.Support.Droid.Features.JobPicker
{
    public class JobPickerFragment : DrivenFragment, IJobPickerView, SwipeRefreshLayout.IOnRefreshListener, SearchView.IOnQueryTextListener
    {
        private const string SearchHint = "Search Jobs";

        /// <summary>
        /// Only this class calls OnNext on these subjects. Subscribers get them through the
        /// read-only IObservable properties below, so outside code cannot push events.
        /// </summary>
        private readonly Subject<object> _addbuttonTapSub = new Subject<object>();
        private readonly Subject<Job> _jobSelectedSub = new Subject<Job>();
        private readonly Subject<string> _searchTextSub = new Subject<string>();
        private readonly Subject<object> _dataRefreshSub = new Subject<object>();
        /// <summary>
        /// Nothing in this class calls OnNext on this subject. It is handed to the add-job screen
        /// in PushAddJobView, so changes there come back out through DataChanged.
        /// </summary>
        private readonly Subject<bool> _dataChangedSub = new Subject<bool>();

        public IObservable<object> AddButtonTapped => _addbuttonTapSub;
        public IObservable<Job> JobSelected => _jobSelectedSub;
        public IObservable<string> SearchTextChanged => _searchTextSub;
        public IObservable<object> DataRefreshed => _dataRefreshSub;
        public IObservable<bool> DataChanged => _dataChangedSub;

        private JobPickerRecyclerAdapter _recyclerAdapter;
        private SwipeRefreshLayout _refreshLayout;
        private FloatingActionButton _fab;
        private ProgressBar _progressBar;
        private SearchView _searchView;

        [Inject]
        public ReportingService Reporting { get; set; }

        [Inject]
        public IActivityNavigation Navigation { get; set; }

        [Inject] 
        public IViewFactory ViewFactory { get; set; }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Injection must happen here, ahead of OnViewReady, because Reporting, Navigation and
            // ViewFactory are used once the view is built. Passing false for attachToRoot leaves
            // attaching the view to the fragment framework.
            ServiceInjector.InjectProperties(this);
            return inflater.Inflate(Resource.Layout.fragment_job_picker_index, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.job_picker_recycler);
            // The adapter gets the selection subject itself, so row taps reach JobSelected without
            // passing through this fragment.
            _recyclerAdapter = new JobPickerRecyclerAdapter(_jobSelectedSub, Reporting);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            recyclerView.AddItemDecoration(new DividerItemDecoration(Context, LinearLayout.Vertical));
            recyclerView.SetAdapter(_recyclerAdapter);

            _refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.job_picker_swipe_refresh_layout);
            _refreshLayout.SetOnRefreshListener(this);

            _fab = view.FindViewById<FloatingActionButton>(Resource.Id.add_job_fab);
            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.job_picker_progress_bar);
            _searchView = view.FindViewById<SearchView>(Resource.Id.job_picker_search);
            _searchView.QueryHint = SearchHint;
            _searchView.SetOnQueryTextListener(this);
            // A non-iconified search view stays expanded as a text field. ClearFocus then stops it
            // from taking focus and opening the keyboard when the screen appears.
            _searchView.SetIconifiedByDefault(false);
            _searchView.ClearFocus();
            // The fragment instance is emitted as the tap value.
            _fab.SetOnClickListener(new OnClickListener(v => _addbuttonTapSub.OnNext(this)));
        }

        public override void OnPause()
        {
            base.OnPause();
            // Hides the soft keyboard when the fragment pauses, using the search view's window
            // token, so it does not stay open over the next screen.
            var imm = (InputMethodManager)Activity.Application.GetSystemService(Android.Content.Context.InputMethodService);
            imm.HideSoftInputFromWindow(_searchView.WindowToken, 0);
        }

        public void PopView()
        {
            Navigation.Pop(1);
        }

        /// <summary>
        /// The adapter's async SetData is awaited before NotifyDataSetChanged. This way the
        /// RecyclerView redraws only after the new items are in place.
        /// </summary>
        void IJobAndTaskView.SetData<T>(System.Collections.Generic.IEnumerable<T> jobModels)
        {
            Activity?.RunOnUiThread(
                async () =>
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
                    _fab.Show();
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
            // The message argument is not used; only the progress bar is shown.
            Activity?.RunOnUiThread(() =>
            {
                _progressBar.Visibility = ViewStates.Visible;
            });
        }

        public void ShowWarning(string body, string title, string actionString)
        {
            Activity?.RunOnUiThread(() =>
            {
                var dialog = Dialogs.SimpleAlert(Context, title, body, actionString);
                dialog.Show();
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
        /// SwipeRefreshLayout calls this on a pull gesture. Its spinner keeps running until
        /// StopRefreshing sets Refreshing back to false.
        /// </summary>
        public void OnRefresh()
        {
            _dataRefreshSub.OnNext(this);
        }

        public void PushAddJobView()
        {
            Activity?.RunOnUiThread(() =>
            {
                // The add-job screen receives _dataChangedSub, so a job saved there is reported
                // back through DataChanged.
                var param = new JobTaskAddViewParam(_dataChangedSub);
                // The as-cast yields null if the factory returns a view that is not a
                // JobAddFragment.
                var fragment = ViewFactory.GetView<IJobTaskAddView<VelraNia.Mobile.Models.JobModel>>(param) as JobAddFragment;
                Navigation.Push(fragment, "add_job", "New Job");
            });
        }

        bool SearchView.IOnQueryTextListener.OnQueryTextChange(string newText)
        {
            // Every text change is emitted, including clearing the field to an empty string, so
            // subscribers can filter as the user types.
            _searchTextSub.OnNext(newText);
            return true;
        }

        bool SearchView.IOnQueryTextListener.OnQueryTextSubmit(string newText)
        {
            // Returning false leaves submit handling to the SearchView's default behaviour;
            // searching is driven only by text changes.
            return false;
        }
    }
}
