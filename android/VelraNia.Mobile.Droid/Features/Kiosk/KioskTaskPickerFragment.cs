/*
 * Shows a searchable, pull-to-refresh list of task codes for a kiosk user to pick, optionally
 * scoped to a job id passed in the fragment arguments. Loading runs off the UI thread. With a job,
 * the task service returns available and recent lists sorted for the current employee and that
 * job; without one, all tasks go into the available list and the recent list is empty. The same
 * load runs in three places: the initial setup, a manual refresh that first syncs tasks and
 * groups, and a push subscription for task changes. Each stores its results in the shared list
 * fields, and once the adapter exists it pushes them to it and reapplies the current search text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Resources;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models.Common;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.UI;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace VelraNia.Mobile.Droid.Features.Kiosk
{
    public class KioskTaskPickerFragment : KioskBaseFragment, SearchView.IOnQueryTextListener, SwipeRefreshLayout.IOnRefreshListener
    {
        /// <summary>
        /// Argument key for the job id. Zero means no job, which selects the all-tasks path with an
        /// empty recent list.
        /// </summary>
        private const string JobIdKey = "job-id";

        private IOnTaskSelectedListener _taskPickerListener;

        private SwipeRefreshLayout _swipeRefreshLayout;
        private RecyclerView _tasks;

        /// <summary>
        /// Shared by setup, refresh and push updates. It is null until the first load, and
        /// SetupAsync reloads only when the available list is null or empty.
        /// </summary>
        private List<TaskCode> _availableTaskList = null;
        private List<TaskCode> _recentTaskList = null;

        private JobTaskPickerAdapter _jobTaskPickerAdapter;

        /// <summary>
        /// Push subscription handle. It is disposed before resubscribing and again in OnDestroy, so
        /// an instance keeps only one live subscription.
        /// </summary>
        private IDisposable _pushObjectEventObs;

        /// <summary>
        /// Last search text the user typed. It is reapplied after every reload so the visible
        /// filter survives refreshes and push updates.
        /// </summary>
        private string _currentSearch = string.Empty;

        [Inject] private IJobService _jobService { get; set; }
        [Inject] private ITaskService _taskService { get; set; }
        [Inject] private ISynchronizer _synchronizer { get; set; }
        [Inject] private INetworkStatus _networkStatus { get; set; }
        [Inject] private IReportingService _reportingService { get; set; }
        [Inject] private IPushObjectEventNotification _pushObjectEventNotification { get; set; }

        private int _jobId;
        /// <summary>
        /// Resolved lazily from _jobId on the first load and reused afterwards. It stays null when
        /// _jobId is zero or the lookup returns null.
        /// </summary>
        private Job _job;

        public KioskTaskPickerFragment()
        {
            // Fills the [Inject] properties at construction, so the services are present before
            // any lifecycle callback runs.
            ServiceInjector.InjectProperties(this);
        }

        /// <summary>
        /// The default jobId of 0 produces the unscoped task list.
        /// </summary>
        public static KioskTaskPickerFragment CreateInstance(int jobId = 0)
        {
            var frag = new KioskTaskPickerFragment();
            var args = new Bundle();
            args.PutInt(JobIdKey, jobId);
            frag.Arguments = args;

            return frag;
        }

        protected override int GetLayoutId()
        {
            return Resource.Layout.kiosk_task_picker;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Read here because Arguments is attached only after the constructor has run.
            _jobId = Arguments.GetInt(JobIdKey);

            _swipeRefreshLayout = view.FindViewById<SwipeRefreshLayout>(Resource.Id.ktp_swiperefresh);
            _swipeRefreshLayout.SetOnRefreshListener(this);

            _tasks = view.FindViewById<RecyclerView>(Resource.Id.ktp_tasks);
            _tasks.AddItemDecoration(new DividerItemDecoration(this.Context, DividerItemDecoration.Vertical));

            var startButton = view.FindViewById<Google.Android.Material.FloatingActionButton.FloatingActionButton>(
                    Resource.Id.k_start_button);
            // The shared layout's start button is not used on this screen.
            startButton.Visibility = ViewStates.Gone;

            var taskSearchView = view.FindViewById<SearchView>(Resource.Id.ktp_task_search);
            taskSearchView.Visibility = ViewStates.Visible;
            taskSearchView.SetOnQueryTextListener(this);
            // Expanded so the search field shows without a tap, then focus is cleared so the field
            // is not focused as the screen opens.
            taskSearchView.Iconified = false;
            taskSearchView.ClearFocus();

            // Started without awaiting, so this method goes on to attach the scroll listener and
            // the push subscription while loading runs.
            SetupAsync();

            var scrollListener = new RecyclerViewOnScrollListener();
            // Scrolling toggles the kiosk info panel; see OnScroll.
            scrollListener.OnScroll += OnScroll;
            _tasks.AddOnScrollListener(scrollListener);

            _pushObjectEventObs?.Dispose();
            // Re-queries the lists whenever a push arrives for a task object; other sync types are
            // ignored.
            _pushObjectEventObs = _pushObjectEventNotification.Queue.Subscribe(async state =>
            {
                try
                {
                if (state.IsType(MobileAppObjectSyncType.Task))
                {
                    // The query runs on a thread-pool thread, and the resulting tuple is assigned
                    // to the shared fields after the await.
                    var taskCodes = await Task.Run(async () =>
                    {
                        if (_jobId != 0 && _job is null)
                        {
                            _job = _jobService.GetJob(_jobId);
                        }

                        if (_job is null)
                        {
                            return (_taskService.GetTasks().ToList(), new List<TaskCode>());
                        }

                        var (available, recent) = await _taskService.GetSortedTasksForEmployeeAndJob(
                            KioskActivity.CurrentUser.EmployeeId, _job);

                        return (available.ToList(), recent.ToList());
                    });

                    (_availableTaskList, _recentTaskList) = taskCodes;
                    
                    // Adapter calls are marshalled to the UI thread. If the fragment is detached,
                    // Activity is null and the update is skipped.
                    Activity?.RunOnUiThread(async () =>
                    {
                        var adapter = _jobTaskPickerAdapter;
                        // A push can arrive before SetupAsync has built the adapter. In that case
                        // the stored lists are used when the adapter is created, because setup
                        // skips its own load when lists are present.
                        if (adapter == null)
                        {
                            return;
                        }
                        await adapter.UpdateAdapterData(_availableTaskList, _recentTaskList);
                        await adapter.SetFilterFromSearchText(_currentSearch);
                    });
                }
                }
                catch (Exception e)
                {
                    // Failures are reported here instead of propagating out of the async callback.
                    _reportingService.HandledException(e);
                }
            });
        }

        public override void OnDestroy()
        {
            // Stops push updates once the fragment is destroyed.
            _pushObjectEventObs?.Dispose();
            _pushObjectEventObs = null;
            
            base.OnDestroy();
        }

        private void OnScroll(object sender, ScrollEventArgs e)
        {
            if (e.direction)
            {
                KioskActivity.HideInfoPanel();
            } else
            {
                KioskActivity.ShowInfoPanel();
            }

        }

        /// <summary>
        /// Must be called before SetupAsync builds the adapter. The listener is passed only to the
        /// adapter's constructor, so a later call does not reach an existing adapter.
        /// </summary>
        public void SetOnTaskSelectedListener(IOnTaskSelectedListener listener)
        {
            _taskPickerListener = listener;
        }

        async Task SetupAsync()
        {
            try
            {
                // BeginWork is paired with an EndWork call on both the success path and the catch
                // path.
                KioskActivity.BeginWork();

                // Skips the query when lists are already present, for example after a push update
                // or from an earlier view of this same fragment instance.
                if (_availableTaskList.IsNullOrEmpty())
                {
                    var taskCodes = await Task.Run(async () =>
                    {
                        if (_jobId != 0 && _job is null)
                        {
                            _job = _jobService.GetJob(_jobId);
                        }

                        if (_job is null)
                        {
                            return (_taskService.GetTasks().ToList(), new List<TaskCode>());
                        }

                        var (available, recent) = await _taskService.GetSortedTasksForEmployeeAndJob(
                            KioskActivity.CurrentUser.EmployeeId, _job);

                        return (available.ToList(), recent.ToList());
                    });

                    (_availableTaskList, _recentTaskList) = taskCodes;

                }

                // The recent list is empty when no job is set.
                _jobTaskPickerAdapter = new JobTaskPickerAdapter(
                    _availableTaskList,
                    _recentTaskList,
                    taskPickerListener: _taskPickerListener);

                _tasks.SetAdapter(_jobTaskPickerAdapter);
                _tasks.SetLayoutManager(new LinearLayoutManager(this.Context));

                KioskActivity.EndWork();
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                if (this.KioskActivity != null)
                {
                    this.KioskActivity.EndWork();
                }
            }
        }

        /// <summary>
        /// Sets up the kiosk chrome for this screen. The back button, current user, info panel and
        /// navigation bar are shown; the logo exit button is hidden.
        /// </summary>
        public override void OnSetUIOptions(KioskActivity.UIOptions options)
        {
            base.OnSetUIOptions(options);
            options.ShowBackButton = true;
            options.ShowCurrentUser = true;
            options.ShowInfoPanel = true;
            options.ShowLogoExitButton = false;
            options.ShowNavigation = true;
        }

        /// <summary>
        /// Always returns false; this fragment adds no back-press handling of its own.
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            return false;
        }

        /// <summary>
        /// Text typed before the adapter exists is neither stored nor applied. Returning true marks
        /// the change as handled.
        /// </summary>
        public bool OnQueryTextChange(string newText)
        {
            if(_jobTaskPickerAdapter != null)
            {
                _currentSearch = newText;
                _jobTaskPickerAdapter.SetFilterFromSearchText(newText);
            }
            return true;
        }

        /// <summary>
        /// Returns false, so the SearchView keeps its default submit behaviour; filtering already
        /// happens on each text change.
        /// </summary>
        public bool OnQueryTextSubmit(string newText)
        {
            return false;
        }

        /// <summary>
        /// async void because this is a framework callback. Both the success path and the catch
        /// path turn off the refresh spinner.
        /// </summary>
        public async void OnRefresh()
        {
            try
            {
                // Without connectivity the sync is skipped entirely, and the current lists stay as
                // they are.
                if (!_networkStatus.GetInternetReachability())
                {
                    Toast.MakeText(Context, LocalizedStrings.NetworkIsNotAvailable, ToastLength.Short).Show();
                    _swipeRefreshLayout.Refreshing = false;
                    return;
                }

                // The filter is cleared before the reload, and the saved search text is reapplied
                // after the new data is set.
                if (_jobTaskPickerAdapter != null)
                {
                    await _jobTaskPickerAdapter.SetFilterFromSearchText(string.Empty);
                }

                var taskCodes = await Task.Run(async () =>
                {
                    // Tasks and groups are synced before the local query so that the lists include
                    // server changes.
                    await _synchronizer.SyncTasks();
                    await _synchronizer.SyncGroups();

                    if (_jobId != 0 && _job is null)
                    {
                        _job = _jobService.GetJob(_jobId);
                    }

                    if (_job is null)
                    {
                        return (_taskService.GetTasks().ToList(), new List<TaskCode>());
                    }

                    var (available, recent) = await _taskService.GetSortedTasksForEmployeeAndJob(
                        KioskActivity.CurrentUser.EmployeeId, _job);

                    return (available.ToList(), recent.ToList());
                });

                (_availableTaskList, _recentTaskList) = taskCodes;

                await _jobTaskPickerAdapter.UpdateAdapterData(_availableTaskList, _recentTaskList);
                await _jobTaskPickerAdapter.SetFilterFromSearchText(_currentSearch);

                _swipeRefreshLayout.Refreshing = false;
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                if (_swipeRefreshLayout != null)
                {
                    _swipeRefreshLayout.Refreshing = false;
                }
            }
        }
    }
}
