/*
 * Shows a searchable, pull-to-refresh list of task codes with an add button, and exposes user
 * actions as Rx streams for the ITaskPickerView driver. Text typed in the layout's search box
 * emits on SearchTextChanged, pulls emit on DataRefreshed, row taps arrive from the adapter on
 * TaskSelected, and the floating button emits on AddButtonTapped. The driver answers through
 * SetData and the loading, warning and add-button calls, each posted to the UI thread, and can
 * open the add-task screen, which is given _dataChangedSub so that DataChanged carries what it
 * emits. Services are injected in OnCreateView before OnViewReady builds the adapter with them.
 */
using System;
using System.Reactive.Subjects;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using VelraNia.Mobile;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.TimeTracking;
using VelraNia.Mobile.UI.TimeTracking.TaskPicker;
using VelraNia.Support.Droid.Common;
using VelraNia.Support.Droid.Features.TimeTracking.TaskAdd;
using VelraNia.Support.Droid.Fragments;
using VelraNia.Support.Droid.Navigation;
using Google.Android.Material.FloatingActionButton;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace VelraNia.Support.Droid.Features.TaskPicker
{
    public class TaskPickerFragment : DrivenFragment, ITaskPickerView, SwipeRefreshLayout.IOnRefreshListener, SearchView.IOnQueryTextListener
    {
        private const string SearchHint = "Search Tasks";

        private readonly Subject<TaskCode> _taskSelectedSub = new Subject<TaskCode>();
        private readonly Subject<object> _addButtonTapSub = new Subject<object>();
        private readonly Subject<string> _searchTextSub = new Subject<string>();
        private readonly Subject<object> _dataRefreshSub = new Subject<object>();
        /// <summary>
        /// This fragment never emits on this subject itself; PushAddTaskView hands it to the
        /// add-task screen, and its values surface as DataChanged.
        /// </summary>
        private readonly Subject<bool> _dataChangedSub = new Subject<bool>();

        private TaskPickerRecyclerAdapter _adapter;
        private SwipeRefreshLayout _refreshLayout;
        private ProgressBar _progressBar;
        private FloatingActionButton _addBtnFab;
        private SearchView _searchView;

        public IObservable<TaskCode> TaskSelected => _taskSelectedSub;

        public IObservable<object> AddButtonTapped => _addButtonTapSub;

        public IObservable<string> SearchTextChanged => _searchTextSub;
        public IObservable<object> DataRefreshed => _dataRefreshSub;
        public IObservable<bool> DataChanged => _dataChangedSub;

        [InjectAttribute]
        public ReportingService Reporting { get; set; }

        [InjectAttribute]
        public IActivityNavigation Navigation { get; set; }

        [InjectAttribute]
        public IViewFactory ViewFactory { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Must run before OnViewReady, which passes the injected Reporting to the adapter;
            // Android calls OnCreateView first.
            ServiceInjector.InjectProperties(this);
            return inflater.Inflate(Resource.Layout.fragment_task_picker_index, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            var recyclerView = view.FindViewById<RecyclerView>(Resource.Id.task_picker_recycler);
            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            recyclerView.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));

            _searchView = view.FindViewById<SearchView>(Resource.Id.task_picker_search);
            _searchView.QueryHint = SearchHint;
            _searchView.SetOnQueryTextListener(this);
            // Keeps the field expanded rather than collapsed to an icon, and ClearFocus stops it
            // from holding focus as the screen opens.
            _searchView.SetIconifiedByDefault(false);
            _searchView.ClearFocus();

            _adapter = new TaskPickerRecyclerAdapter(_taskSelectedSub, Reporting);
            recyclerView.SetAdapter(_adapter);

            _refreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.task_picker_swipe_refresh_layout);
            _refreshLayout.SetOnRefreshListener(this);

            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.task_picker_progress_bar);
            _addBtnFab = view.FindViewById<FloatingActionButton>(Resource.Id.add_task_fab);
            // Each tap emits the fragment on AddButtonTapped; the add screen itself opens only
            // when PushAddTaskView is called.
            _addBtnFab.SetOnClickListener(new OnClickListener(v => _addButtonTapSub.OnNext(this)));
        }

        public override void OnPause()
        {
            // The base runs first, so IsVisible emits false before the keyboard is hidden; there
            // are no null checks, so this needs an attached Activity and the search box set in
            // OnViewReady.
            base.OnPause();
            ((InputMethodManager)Activity.Application.GetSystemService(Context.InputMethodService))
                .HideSoftInputFromWindow(_searchView.WindowToken, 0);
        }

        public override void OnError(string message)
        {
            // Posted to the UI thread so it can be called from any thread; with a null Activity
            // the message is dropped.
            Activity?.RunOnUiThread(() => Toast.MakeText(Context, message, ToastLength.Short).Show());
        }

        /**
         * ITaskPickerView implementations
         */
        public void PopView()
        {
            // Goes back a single screen, whereas the job search screen pops to the root.
            Navigation.Pop();
        }

        void IJobAndTaskView.SetData<T>(System.Collections.Generic.IEnumerable<T> tasks)
        {
            // Fills the adapter asynchronously on the UI thread and redraws only after the load
            // has completed.
            Activity?.RunOnUiThread(async () =>
            {
                await _adapter.SetData(tasks);
                _adapter.NotifyDataSetChanged();
            });
        }

        public void ShowAddButton(bool show)
        {
            // The flag is applied on the UI thread, using the floating button's own Show and Hide.
            Activity?.RunOnUiThread(() =>
            {
                if (show)
                    _addBtnFab.Show();
                else
                    _addBtnFab.Hide();
            });
        }

        public void ShowLoading(string message)
        {
            Activity?.RunOnUiThread(() => _progressBar.Visibility = ViewStates.Visible);
        }

        public void HideLoading()
        {
            Activity?.RunOnUiThread(() => _progressBar.Visibility = ViewStates.Gone);
        }

        public void ShowWarning(string body, string title, string actionString)
        {
            Activity?.RunOnUiThread(() =>
            {
                Dialogs.SimpleAlert(Context, title, body, actionString).Show();
            });
        }

        public void StopRefreshing()
        {
            // Clears the spinner started by the user's pull; the layout keeps spinning after
            // OnRefresh until this is set.
            Activity?.RunOnUiThread(() => _refreshLayout.Refreshing = false);
        }

        // SwipeRefreshLayout.IOnRefreshListener implementation
        public void OnRefresh() => _dataRefreshSub.OnNext(this);

        // SearchView.IOnQueryTextListener implementation
        public bool OnQueryTextChange(string newText)
        {
            // Every change is forwarded, including the empty string when the field is cleared;
            // returning true marks it handled.
            _searchTextSub.OnNext(newText);
            return true;
        }

        /// <summary>
        /// False lets SearchView apply its default submit behaviour; filtering relies on text
        /// changes alone.
        /// </summary>
        public bool OnQueryTextSubmit(string newText) => false;

        /// <summary>
        /// Opens the add task screen
        /// </summary>
        public void PushAddTaskView()
        {
            // Builds the add-task screen on the UI thread and hands it _dataChangedSub, so
            // anything it emits there reaches DataChanged subscribers; pushed with tag add_task
            // and title New Task.
            Activity?.RunOnUiThread(() =>
            {
                var taskAddViewParams = new JobTaskAddViewParam(_dataChangedSub);
                var view = ViewFactory.GetView<IJobTaskAddView<TaskModel>>(taskAddViewParams) as TaskAddFragment;
                Navigation.Push(view, "add_task", "New Task");
            });
        }
    }
}
