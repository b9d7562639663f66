/*
 * Shows one week of schedule items for either an employee or a job, as one page inside a
 * ViewPager2 owned by the hosting activity. OnCreate injects services and subscribes to schedule
 * and network events, and OnViewCreated reads the page arguments, wires views and listeners, then
 * calls SetData. SetData runs on the UI thread, checks connectivity, fetches the week model on the
 * thread pool, fills the week header and total hours, and hands the mapped items to the recycler
 * adapter, or shows an empty-state panel instead. Schedule events, pull-to-refresh and the retry
 * button force a reload, while network events reload only when connectivity actually changed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.ViewPager2.Widget;
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Scheduling;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.ViewModels;
using VelraNia.Mobile.WebApi;
using Google.Android.Material.FloatingActionButton;
using Serilog;
using AlertDialog = Android.App.AlertDialog;
using CSDateTimeLocale = VelraNia.Locale.DateTimeLocale.CSDateTimeLocale;

namespace VelraNia.Mobile.Droid.Features.Schedule
{
    /// <summary>
    /// Acts as its own pull-to-refresh and click listener through explicit interface
    /// implementations, so those handlers are only reachable through the interfaces.
    /// </summary>
    public class ScheduleIndexPageFragment : Fragment, SwipeRefreshLayout.IOnRefreshListener, View.IOnClickListener
    {

        /// <summary>
        /// Bundle keys read from Arguments in OnViewCreated; the value under CurrentPickerItemKey
        /// is a JSON-serialized SchedulerPickerItem.
        /// </summary>
        public const string CompanyWeekIndexKey = "CompanyWeekIndex";
        public const string EmployeeIdKey = "EmployeeId";
        public const string CanMoveForwardKey = "CanMoveForward";
        public const string CanMoveBackKey = "CanMoveBack";
        public const string CanEditKey = "CanEdit";
        public const string JobIdKey = "JobIdKey";
        public const string CurrentPickerItemKey = "pickerItemKey";

        /// <summary>
        /// EditScheduleResult is the request code passed to StartActivityForResult when the
        /// add-schedule screen is opened.
        /// </summary>
        public const int ItemClockInRequestCode = 1;
        public const int EditScheduleResult = 2;

        /// <summary>
        /// Injected properties stay null until ServiceInjector.InjectProperties runs in OnCreate,
        /// so no member may touch them before that call.
        /// </summary>
        [Inject]
        private Func<User> _funcUser { get; set; }

        [Inject]
        private IEmployeeService _employeeService { get; set; }

        [Inject]
        private IJobService _jobService { get; set; }

        [Inject]
        private INetworkMonitor _networkMonitor { get; set; }

        [Inject]
        private IScheduleService _scheduleService { get; set; }

        [Inject]
        private IReportingService _reportingService { get; set; }

        [Inject]
        private INetworkStatus _networkStatus { get; set; }


        /// <summary>
        /// Comes from the arguments, falling back to the signed-in user's EmployeeId, or -1 when
        /// the user is not authenticated.
        /// </summary>
        private int _employeeId;

        /// <summary>
        /// Passed to the schedule service to pick which week is loaded; 0 when no argument is
        /// given.
        /// </summary>
        private int _weekIndex;

        private bool _canMoveForward;
        private bool _canMoveBack;
        private bool _canEdit;

        /// <summary>
        /// Copied from the picker item and decides in SetData whether the employee or the job
        /// schedule is fetched.
        /// </summary>
        SchedulerPickerType _currentScheduleIndexItemType;
        Job _currentJob;
        SchedulerPickerItem _currentPickerItem;

        private TextView _selectedWeek;
        private TextView _totalHours;
        private TextView _noItemsLbl;
        private TextView _backImg;
        private TextView _forwardImg;
        private TextView _noItemsIcon;

        private SwipeRefreshLayout _swipeRefresh;
        private RelativeLayout _noItemsLayout;
        private Button _noItemsRefreshBtn;
        /// <summary>
        /// Applied to both ends of the week so the header reads as "start ― end".
        /// </summary>
        private readonly IDateTimeFormat _selectedWeekFormat = CSDateTimeLocale.CreateFormat("MMM d", "d MMM", "MMM d");

        private FloatingActionButton _addTimeBtn;

        private ScheduleIndexRecyclerAdapter _scheduleAdapter;

        private string _material_no_wifi;
        private string _material_list;
        /// <summary>
        /// Connectivity as last seen by SetData; OnNetworkStatusChange compares against it so
        /// repeated events with an unchanged status cause no reload.
        /// </summary>
        bool _networkConnected = false;

        public override void OnCreate(Bundle savedInstanceState)
        {

            // Must run before the subscriptions below, which would otherwise dereference null
            // services.
            ServiceInjector.InjectProperties(this);

            base.OnCreate(savedInstanceState);

            _scheduleService.SchedulesChanged += OnScheduleChanged;
            _scheduleService.SchedulesWereDeleted += OnScheduleChanged;
            _networkStatus.NetworkStatusChanged += OnNetworkStatusChange;
        }

        public override void OnDestroy()
        {
            // The null checks keep teardown from throwing if injection never filled these
            // services.
            if (_scheduleService != null)
            {
                _scheduleService.SchedulesChanged -= OnScheduleChanged;
                _scheduleService.SchedulesWereDeleted -= OnScheduleChanged;
            }

            if (_networkStatus != null)
            {
                _networkStatus.NetworkStatusChanged -= OnNetworkStatusChange;
            }
            base.OnDestroy();
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            var user = _funcUser();

            // -1 marks "no employee" when the user is not signed in.
            var defaultEmployeeId = user.IsAuthenticated ? user.EmployeeId : -1;

            if (Arguments != null)
            {
                _weekIndex = Arguments.GetInt(CompanyWeekIndexKey, 0);
                _employeeId = Arguments.GetInt(EmployeeIdKey, defaultEmployeeId);
                _canMoveForward = Arguments.GetBoolean(CanMoveForwardKey, true);
                _canMoveBack = Arguments.GetBoolean(CanMoveBackKey, true);
                _canEdit = Arguments.GetBoolean(CanEditKey, false);

                // A missing job id falls back to 0 before the job is looked up.
                var jobId = Arguments.GetInt(JobIdKey, 0);
                _currentJob = _jobService.GetJob(jobId);
                // The picker item's Type, not the job or employee id, decides which schedule
                // SetData loads.
                _currentPickerItem = Newtonsoft.Json.JsonConvert.DeserializeObject<SchedulerPickerItem>(Arguments.GetString(CurrentPickerItemKey));
                _currentScheduleIndexItemType = _currentPickerItem.Type;
            }
            else
            {
                // Without arguments, the picker item and job are left unset and the type keeps its
                // default value.
                _weekIndex = 0;
                _employeeId = defaultEmployeeId;
                _canMoveForward = true;
                _canMoveBack = true;
                _canEdit = false;
            }

            _backImg = view.FindViewById<TextView>(Resource.Id.backImg);
            _selectedWeek = view.FindViewById<TextView>(Resource.Id.selectedWeek);
            _totalHours = view.FindViewById<TextView>(Resource.Id.totalHours);
            _forwardImg = view.FindViewById<TextView>(Resource.Id.forwardImg);
            _noItemsLbl = view.FindViewById<TextView>(Resource.Id.noItemsLbl);

            var listView = view.FindViewById<RecyclerView>(Resource.Id.scheduleListView);

            _noItemsIcon = view.FindViewById<TextView>(Resource.Id.noItemsIcon);
            _noItemsIcon.Text = LocalizedStrings.NoNetworkAvailable;

            _swipeRefresh = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefresh);
            _noItemsLayout = view.FindViewById<RelativeLayout>(Resource.Id.noItemsLayout);
            _noItemsRefreshBtn = view.FindViewById<Button>(Resource.Id.noItemsRefreshBtn);
            _noItemsRefreshBtn.Text = LocalizedStrings.TryAgain;

            // The adapter is built with the page's employee id.
            _scheduleAdapter = new ScheduleIndexRecyclerAdapter(_employeeId);

            listView.SetLayoutManager(new LinearLayoutManager(Context));
            listView.SetAdapter(_scheduleAdapter);

            // Clearing first means a re-created view never stacks a second FAB scroll listener on
            // the list.
            listView.ClearOnScrollListeners();

            // The add button lives in the activity layout and is shared by all pages; since a view
            // holds a single click listener, the page whose view was created last receives its
            // clicks.
            _addTimeBtn = Activity.FindViewById<FloatingActionButton>(Resource.Id.addTimeBtn);
            _addTimeBtn.SetOnClickListener(this);

            // The button hides and shows on scroll only when editing is allowed.
            if (_canEdit)
                listView.AddOnScrollListener(new FabOnScrollListener(_addTimeBtn));
            _backImg.SetOnClickListener(this);
            _forwardImg.SetOnClickListener(this);
            _backImg.Clickable = _forwardImg.Clickable = true;

            _swipeRefresh.SetOnRefreshListener(this);

            _noItemsRefreshBtn.SetOnClickListener(this);
            _material_no_wifi = Resources.GetString(Resource.String.material_no_wifi);
            _material_list = Resources.GetString(Resource.String.material_list);
            // Initial load is not forced; later refresh paths pass true.
            SetData(false);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.ScheduleIndexPageFragment, container, false);
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            // Reports low memory tagged with this fragment's name.
            _reportingService.LowMemory("ScheduleIndexPageFragment");
        }

        /// <summary>
        /// Both "changed" and "deleted" schedule events lead to a forced reload of the current
        /// week.
        /// </summary>
        private void OnScheduleChanged(object sender, EventArgs args)
        {
            SetData(true);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Dispatches on the clicked view's id; the add branch awaits a permission check, so the
        /// handler is async void.
        /// </summary>
        async void View.IOnClickListener.OnClick(View v)
        {
            var id = v.Id;

            switch (id)
            {
                case Resource.Id.addTimeBtn:

                    // Context is null once the fragment is detached, and the intents below need
                    // it.
                    if (Context == null) return;

                    Intent intent;

                    // A job page opens the add screen preset to the job with no permission check;
                    // an employee page first requires the EditSchedules permission for that
                    // employee.
                    if (_currentPickerItem.Type == SchedulerPickerType.Job)
                    {
                        intent = EditActivity.GetScheduleAddIntent(Context, pageJobId: _currentPickerItem.Id);
                    }
                    else
                    {
                        var allowed = await _employeeService.IsPermitted(PermissionEnum.EditSchedules, _employeeId);
                        if (!allowed)
                        {
                            Dialogs.SimpleAlert(Activity, LocalizedStrings.NotPermitted, LocalizedStrings.YoureNotPermittedToPerformThisAction).Show();
                            return;
                        }
                        intent = EditActivity.GetScheduleAddIntent(Context, _employeeId);
                    }


                    // Launched with EditScheduleResult; OnActivityResult only defers to the base
                    // class, so refreshes come from schedule service events.
                    StartActivityForResult(intent, EditScheduleResult);
                    break;

                case Resource.Id.noItemsRefreshBtn:
                    SetData(true);
                    break;

                case Resource.Id.backImg:
                case Resource.Id.forwardImg:
                    // Arrows move the activity's pager one page with animation, e.g. from item 3
                    // to 2 for back, and only when the matching can-move flag allows it.
                    var viewPager = Activity.FindViewById<ViewPager2>(Resource.Id.schedulePages);
                    if (viewPager != null)
                    {
                        if (id == Resource.Id.backImg && _canMoveBack)
                        {
                            viewPager.SetCurrentItem(viewPager.CurrentItem - 1, true);
                        }
                        else if (id == Resource.Id.forwardImg && _canMoveForward)
                        {
                            viewPager.SetCurrentItem(viewPager.CurrentItem + 1, true);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Swaps the list for the empty-state panel; with hasNoConnection the arrows and hours are
        /// hidden, the header shows the no-connection text, and pager swiping is turned off,
        /// otherwise swiping is turned back on.
        /// </summary>
        private void ShowNoItemsLayout(string buttonText, string labelText, string imageText, bool hasNoConnection)
        {
            _swipeRefresh.Visibility = ViewStates.Gone;
            _noItemsLayout.Visibility = ViewStates.Visible;
            _noItemsLbl.Text = labelText;
            _noItemsRefreshBtn.Text = buttonText;
            _noItemsIcon.Text = imageText;
            if (hasNoConnection)
            {
                _backImg.Visibility = ViewStates.Gone;
                _selectedWeek.Text = LocalizedStrings.NoConnectionAvailable;
                _totalHours.Visibility = ViewStates.Gone;
                _forwardImg.Visibility = ViewStates.Gone;
            }

            // Activity can be null when this runs after the fragment has been detached.
            if (Activity != null)
            {
                var viewPager = Activity.FindViewById<ViewPager2>(Resource.Id.schedulePages);
                if (viewPager != null)
                {
                    viewPager.UserInputEnabled = !hasNoConnection;
                }
            }


        }

        /// <summary>
        /// Returns without doing anything unless the current user is an AuthenticatedUser, whose
        /// Employee supplies the date format below.
        /// </summary>
        private void SetData(bool forceReload)
        {
            var user = _funcUser() as AuthenticatedUser;
            if (user == null) return;


            Activity.RunOnUiThread(async () =>
            {
                // Recorded before anything else so network events compare against the status this
                // load used.
                _networkConnected = _networkMonitor.CurrentStatus.HasConnection;


                // The add button is visible only when editing is allowed and the device is online.
                if (_canEdit && _networkConnected)
                {
                    _addTimeBtn.FadeIn(1000, 100);
                }
                else
                {
                    _addTimeBtn.FadeOut(100, 100);
                }

                // Offline stops here, before the try block, so the refresh spinner is left as it
                // was.
                if (!_networkConnected)
                {
                    ShowNoItemsLayout(LocalizedStrings.TryAgain, LocalizedStrings.NoConnectionAvailable, _material_no_wifi, true);
                    return;
                }

                try
                {
                    _selectedWeek.Text = LocalizedStrings.LoadingDotDotDot;

                    _noItemsLayout.Visibility = ViewStates.Gone;
                    _swipeRefresh.Visibility = ViewStates.Visible;
                    _swipeRefresh.Refreshing = true;
                    // A forced reload empties the adapter first so items from the previous load
                    // are not shown during the fetch.
                    if (forceReload)
                    {
                        _scheduleAdapter.Clear();
                    }


                    // The service call runs on the thread pool and its result is awaited back on
                    // the UI thread.
                    var model = await Task.Run(async () =>
                    {
                        ScheduleEventWeekModel scheduleEntity;

                        switch (_currentScheduleIndexItemType)
                        {
                            case SchedulerPickerType.Employee:
                                scheduleEntity = await _scheduleService.GetScheduleForEmployee(_employeeId, _weekIndex, forceReload);
                                break;

                            case SchedulerPickerType.Job:
                                // A page without a job queries with job id 0.
                                var jobId = _currentJob == null ? 0 : _currentJob.JobId;
                                scheduleEntity = await _scheduleService.GetScheduleForJob(jobId, _weekIndex, forceReload);
                                // When the job has an address, its fields are copied onto every
                                // schedule in the week.
                                foreach (var schedule in scheduleEntity.Schedules)
                                {
                                    if (_currentJob.JobAddress != null)
                                    {
                                        schedule.City = _currentJob.JobAddress.City;
                                        schedule.Country = _currentJob.JobAddress.Country;
                                        schedule.PostalCode = _currentJob.JobAddress.PostalCode;
                                        schedule.StateProv = _currentJob.JobAddress.State;
                                        schedule.Street1 = _currentJob.JobAddress.Street;
                                    }
                                }
                                break;

                            default:
                                // Caught by the catch block below, which shows the error panel.
                                throw new ArgumentException("Invalid Schedule Type " + _currentScheduleIndexItemType);
                        }

                        return scheduleEntity;
                    });

                    // A null model is treated like a failed fetch and also disables paging.
                    if (model == null)
                    {
                        ShowNoItemsLayout(LocalizedStrings.Refresh, LocalizedStrings.SorryWeCouldntRetrieveYourSchedulePleaseTryAgainLater, _material_list, true);
                        return;
                    }

                    // Arrows are restored here because an earlier empty-state call may have hidden
                    // them.
                    _forwardImg.Visibility = _canMoveForward ? ViewStates.Visible : ViewStates.Gone;
                    _backImg.Visibility = _canMoveBack ? ViewStates.Visible : ViewStates.Gone;

                    var employee = user.Employee;

                    // Both week bounds are formatted with the employee's own date-time format
                    // setting.
                    var fromDate = new CSDateTimeLocale(model.WeekStart.DateTime, employee.DateTimeFormat, false, false);
                    var toDate = new CSDateTimeLocale(model.WeekEnd.DateTime, employee.DateTimeFormat, false, false);
                    _selectedWeek.Text = $"{fromDate.FormattedAs(_selectedWeekFormat)} ― {toDate.FormattedAs(_selectedWeekFormat)}";

                    // Hours are shown only when the model has a value; "0.##" prints 40 as "40"
                    // and 37.5 as "37.5".
                    if (model.ScheduledHours is { } scheduledHours)
                    {
                        _totalHours.Text = $"{scheduledHours:0.##} {LocalizedStrings.Hrs}";
                        _totalHours.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        _totalHours.Visibility = ViewStates.Gone;
                    }

                    // The empty panel appears only when both schedules and time-off requests are
                    // null or empty; paging stays enabled.
                    if (model.Schedules.IsNullOrEmpty() && model.TimeOffRequests.IsNullOrEmpty())
                    {
                        ShowNoItemsLayout(LocalizedStrings.Refresh, LocalizedStrings.NoScheduleItemsForThisWeek, _material_list, false);
                        return;
                    }

                    // Do this in the Thread Pool so the UI isn't blocked
                    var (items, timeOffRequests) = await Task.Run(() =>
                    {
                        // Null lists become empty so the mapping never throws on a missing
                        // collection.
                        var scheduleItems = model.Schedules
                            .EmptyIfNull()
                            .Select(sched => sched.ToScheduleAppModel(employee.DateTimeFormat))
                            .ToList();

                        var timeOffItems = model.TimeOffRequests
                            .EmptyIfNull()
                            .ToTimeOffRequests()
                            .ToList();

                        return (scheduleItems, timeOffItems);
                    });
                    // The adapter receives both lists plus the page type so it can lay out items
                    // for employee or job views.
                    await _scheduleAdapter?.SetScheduleItems(items, timeOffRequests, _currentScheduleIndexItemType);

                }
                catch (Exception e)
                {
                    // Any failure, including an unknown page type, shows the error panel, reports
                    // the exception and shows a toast when still attached.
                    ShowNoItemsLayout(LocalizedStrings.Refresh, LocalizedStrings.SorryWeCouldntRetrieveYourSchedulePleaseTryAgainLater, _material_list, true);
                    _reportingService.HandledException(e);
                    if (Context != null)
                        Toast.MakeText(Context, LocalizedStrings.SorryAnErrorOccurred, ToastLength.Long)?.Show();
                }
                finally
                {
                    // Runs on every path inside the try block, including the early returns, so the
                    // spinner always stops.
                    _swipeRefresh.Refreshing = false;
                }
            });
        }

        /// <summary>
        /// Pull-to-refresh always forces a reload.
        /// </summary>
        void SwipeRefreshLayout.IOnRefreshListener.OnRefresh()
        {
            SetData(true);
        }

        private void OnNetworkStatusChange(object sender, EventArgs e)
        {
            // Reloads, not forced, only when connectivity differs from what the last SetData call
            // saw.
            if (_networkConnected != _networkMonitor.CurrentStatus.HasConnection)
            {
                SetData(false);
            }
        }
    }
}
