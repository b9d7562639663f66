/*
 * Drives a searchable, pull-to-refresh list of jobs or tasks for a view. Data comes from the
 * params' GetData delegate, which runs on a background task, and the result is cached in _data.
 * The cache is reused until it is empty or DataChanged asks for a reset. OnViewAppeared wires the
 * search, refresh and data-change streams, and OnViewAppearedAsync does the first load behind a
 * loading indicator. Search filters the cached grouped list, and refresh syncs through
 * ISynchronizer before reloading, with the sync steps chosen by the params' PickerType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Filesystem;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.UI.TimeTracking.Models;

namespace VelraNia.Mobile.UI.TimeTracking
{
    public class JobTaskViewDriverBase<JView, T> : ViewDriver<JView> where JView : class, IJobAndTaskView where T : class
    {
        private const string ErrorText = "Sorry, something went wrong.";

        private const string NoNetwork = "No network available. Please try again later.";

        private readonly ReportingService _reporting;

        private readonly INetworkStatus _networkStatus;

        private readonly string _loadingText;

        /// <summary>
        /// Supplies both the loader and the picker type, and is shared by every load path below.
        /// </summary>
        private readonly JobTaskParamsBase<T> _paramz;

        /// <summary>
        /// Starts empty so the first appearance loads. OnDataChanged resets it to an empty list,
        /// and a refresh replaces it.
        /// </summary>
        private List<T> _data = new List<T>();

        private readonly ISynchronizer _synchronizer;

        public JobTaskViewDriverBase(JView view, ReportingService reporting, JobTaskParamsBase<T> paramz, INetworkStatus networkStatus, ISynchronizer synchronizer, string loadingText)
        {
            _reporting = reporting;
            _networkStatus = networkStatus;
            _loadingText = loadingText;
            _paramz = paramz;
            _synchronizer = synchronizer;
            SetView(view);
        }

        protected override async Task OnViewAppearedAsync(JView view)
        {
            try
            {
                view.ShowLoading(_loadingText);

                // Loads only when the cache is empty, so when the view reappears it shows the
                // cached list without calling GetData again.
                if (_data.IsNullOrEmpty())
                {
                    // Task.Run keeps both the loader call and the ToList materialisation off the
                    // calling thread.
                    _data = await Task.Run(async () => (await _paramz.GetData()).ToList());
                }
                
                view?.SetData(_data);

                view?.HideLoading();
            }
            catch (Exception e)
            {

                _reporting.HandledException(e);

                view?.OnError(ErrorText);

                view?.HideLoading();
            }
        }

        /// <summary>
        /// Each subscription is kept so it can be disposed before resubscribing. Search and refresh
        /// end when the view disappears; data-change ends only when the driver completes.
        /// </summary>
        System.IDisposable _searchTextChange, _dataRefreshed, _dataChanged;

        protected override void OnViewAppeared(JView view)
        {
            // Disposing the previous subscription first keeps repeated appearances from stacking
            // duplicate handlers.
            _searchTextChange?.Dispose();

            // The async handler catches its own exceptions, reports them and shows ErrorText,
            // because nothing awaits a subscription callback.
            _searchTextChange = view.SearchTextChanged.Subscribe(async text =>
            {
                try
                {
                    await OnSearchTextChangedAsync(text);
                }
                catch (Exception e)
                {
                    _reporting.HandledException(e);

                    View?.OnError(ErrorText);
                }
            });

            _dataRefreshed?.Dispose();

            _dataRefreshed = view.DataRefreshed.Subscribe(async obj => await OnDataRefreshedAsync());

            _dataChanged?.Dispose();
            
            _dataChanged = view.DataChanged.Subscribe(OnDataChanged);
        }

        protected override void OnViewDisappeared(JView view)
        {
            // DataChanged stays subscribed while the view is hidden. A reset requested in the
            // meantime empties the cache, so the next appearance reloads.
            _searchTextChange?.Dispose();
            _dataRefreshed?.Dispose();
        }

        protected override void OnViewCompleted()
        {
            _dataChanged?.Dispose();
        }

        private void OnDataChanged(bool needsReset)
        {
            if (needsReset) _data = new List<T>();
        }

        /// <summary>
        /// Filters the cached list by text without changing _data. It reloads first if the cache is
        /// empty. It reads View once, and if the view has gone the call simply ends.
        /// </summary>
        private async Task OnSearchTextChangedAsync(string text)
        {
            if (_data.IsNullOrEmpty())
            {
                _data = await Task.Run(async () => (await _paramz.GetData()).ToList());
            }

            var view = View;

            if (view == null)
            {
                return;
            }

            // Null becomes empty, and other text is lower-cased and trimmed: "  Paint " becomes
            // "paint". Blank text restores the full unfiltered list.
            var searchString = text?.ToLower()?.Trim() ?? string.Empty;

            if (string.IsNullOrWhiteSpace(searchString))
            {
                view.SetData(_data);

                return;
            }

            // Flattens each group into (title, type, item) rows and keeps the rows whose
            // NameAndCode or NameAndNumber contains the search text. It then regroups them by type
            // and title, so groups with no matching rows disappear. For example, a group holding
            // "Paint 01" and "Sand 02", searched for "paint", comes back holding only "Paint 01".
            var filteredList = await Task.Run(() =>
            {
                switch (_data)
                {
                    // This pattern matches only when T is the grouped type itself, and in that
                    // case the as List<T> cast gives back the same list type.
                    case List<JobTaskGroup<TaskCode>> g:
                        return g.SelectMany(tg => tg.Select(tsk => new { GroupTitle = tg.GroupTitle, GroupType = tg.GroupType, Task = tsk }))
                            .Where(tsg => tsg.Task.NameAndCode.ToLower().Contains(searchString))
                            .GroupBy(tsg => new { GroupType = tsg.GroupType, GroupTitle = tsg.GroupTitle },
                                tsk => tsk.Task)
                            .Select(tg => new JobTaskGroup<TaskCode>(tg.Key.GroupTitle, tg.Key.GroupType, tg)).ToList() as List<T>;
                    case List<JobTaskGroup<Job>> jobGroups:
                        return jobGroups.SelectMany(jg => jg.Select(j => new { GroupTitle = jg.GroupTitle, GroupType = jg.GroupType, Job = j }))
                            .Where(jsg => jsg.Job.NameAndNumber.ToLower().Contains(searchString))
                            .GroupBy(jsg => new { GroupType = jsg.GroupType, GroupTitle = jsg.GroupTitle },
                                j => j.Job)
                            .Select(jg => new JobTaskGroup<Job>(jg.Key.GroupTitle, jg.Key.GroupType, jg)).ToList() as
                            List<T>;
                }

                // Any other list type reaches this throw, for example ungrouped items. The search
                // handler's catch reports it and shows ErrorText.
                throw new NotSupportedException($"The type of {_data.GetType()} is not supported.");
            });

            view?.SetData(filteredList);
        }

        /// <summary>
        /// Pull-to-refresh handler. It needs connectivity, runs the sync, then reloads the cache.
        /// StopRefreshing is called on every path, including errors, so the spinner always ends.
        /// </summary>
        private async Task OnDataRefreshedAsync()
        {
            try
            {
                if (!_networkStatus.GetInternetReachability())
                {
                    View.StopRefreshing();

                    View.OnError(NoNetwork);

                    return;
                }

                // Job picker: syncs jobs and then groups, in that order, and always reloads
                // afterwards.
                if (_paramz.PickerType == JobTaskPickerType.Job)
                {
                    await Task.Run(async () =>
                    {
                        await _synchronizer.SyncJobs();
                        await _synchronizer.SyncGroups();
                    });

                    _data = await Task.Run(async () => (await _paramz.GetData()).ToList());

                    View?.SetData(_data);
                }
                else
                {
                    // Task picker: groups are synced only when the task sync returned false. The
                    // list reloads only when one of the two calls returned true; when both return
                    // false, the cached list stays as it was.
                    var tasksOrGroupsHaveBeenUpdated = await Task.Run(async () =>
                    {
                        var hasBeen = await _synchronizer.SyncTasks();
                        if (!hasBeen)
                        {
                            hasBeen = await _synchronizer.SyncGroups();
                        }
                        return hasBeen;
                    });

                    if (tasksOrGroupsHaveBeenUpdated)
                    {
                        _data = await Task.Run(async () => (await _paramz.GetData()).ToList());

                        View?.SetData(_data);
                    }
                }

                View?.StopRefreshing();

            }
            catch (Exception e)
            {
                _reporting.HandledException(e);

                View?.StopRefreshing();

                View?.OnError(ErrorText);
            }
        }
    }
}
