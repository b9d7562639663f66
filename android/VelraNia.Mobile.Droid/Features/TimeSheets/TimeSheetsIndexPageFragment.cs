/*
 * Shows one week of one employee's timesheet as a page inside a ViewPager2 owned by the host
 * activity. OnCreate injects services and subscribes to network status changes. OnViewCreated
 * reads the page arguments, binds views, wires click and refresh listeners and starts the first
 * load. Every reload path (swipe, the placeholder button, a connectivity flip) goes through
 * SetData. SetData fetches the week off the UI thread and then fills the header, the totals row
 * and the list, or shows a placeholder instead. The back and forward arrows page the activity's
 * pager rather than reloading this fragment.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using VelraNia.Locale.DateTimeLocale;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.ViewPager2.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Timesheets;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Extensions;
using VelraNia.Mobile.UI.Models;

namespace VelraNia.Mobile.Droid.Features.TimeSheets
{
    /// <summary>
    /// Acts as its own click listener for the arrows, the placeholder button and the shared FAB,
    /// and as the swipe-refresh listener, so OnClick switches on the view id.
    /// </summary>
    public class TimeSheetsIndexPageFragment : AndroidX.Fragment.App.Fragment, SwipeRefreshLayout.IOnRefreshListener, View.IOnClickListener
    {
        /// <summary>
        /// Argument keys read in OnViewCreated; callers put these into the fragment's Arguments
        /// bundle. The access-control entry holds a TimesheetsAccessControl value stored as an int.
        /// </summary>
        public const string CompanyWeekIndexKey = "CompanyWeekIndex";
        public const string EmployeeIdKey = "EmployeeId";
        public const string CanEditEmployeeKey = "CanEditEmployee";
        public const string CanMoveForwardKey = "CanMoveForward";
        public const string CanMoveBackKey = "CanMoveBack";
        public const string TimesheetAccessControlKey = "CanEditOwnNotes";

        /// <summary>
        /// Invoked on each use rather than cached, so OnViewCreated and SetData each see the user
        /// current at that moment.
        /// </summary>
        [Inject]
        private Func<User> _funcUser { get; set; }

        [Inject]
        private ITimesheetService _timesheetService { get; set; }

        [Inject]
        private IEmployeeService _employeeService { get; set; }

        [Inject]
        private INetworkMonitor _networkMonitor { get; set; }

        [Inject]
        private IReportingService _reportingService { get; set; }

        [Inject]
        private INetworkStatus _networkStatus { get; set; }

        /// <summary>
        /// Page state taken from Arguments in OnViewCreated and read by SetData, AddTime and
        /// OnClick. No other code changes these fields.
        /// </summary>
        private int _weekIndex;
        private int _employeeId;
        private bool _canMoveForward;
        private bool _canMoveBack;
        private bool _canEditEmployee;

        private TextView _forward;
        private TextView _back;
        private TextView _noItemsIcon;
        private TextView _header;

        private TextView _regularTime;
        private TextView _breakTime;
        private TextView _overTime;
        private TextView _doubleTime;
        private TextView _timeOff;
        private TextView _totalTime;

        private TextView _noItemsLbl;
        private RelativeLayout _noItemsLayout;
        private SwipeRefreshLayout _swipeRefresh;
        private Button _noItemsRefreshBtn;

        private Google.Android.Material.FloatingActionButton.FloatingActionButton _addTimeBtn;

        private TimeSheetsIndexRecyclerAdapter _timeSheetAdapter;

        /// <summary>
        /// Icon texts for the placeholder's icon view, loaded once the view exists; empty when
        /// Resources is unavailable.
        /// </summary>
        private string _material_no_wifi;
        private string _material_list;
        /// <summary>
        /// Connectivity as last seen by SetData. OnNetworkStatusChange compares against it so that
        /// only a real change triggers a reload.
        /// </summary>
        private bool _networkConnected;

        /// <summary>
        /// Shared by the start and end dates of the header. Each date is rendered through the
        /// employee's own DateTimeFormat setting.
        /// </summary>
        private readonly VelraNia.Locale.DateTimeLocale.IDateTimeFormat _selectedWeekFormat = VelraNia.Locale.DateTimeLocale.CSDateTimeLocale.CreateFormat(
            "MMM d", "d MMM", "MMM d");

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Must run before the subscription below, because _networkStatus is only set by
            // injection.
            ServiceInjector.InjectProperties(this);

            _networkStatus.NetworkStatusChanged += OnNetworkStatusChange;
        }

        public override void OnDestroy()
        {
            // Guards against an unset property so teardown does not throw.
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
            // An unauthenticated user yields -1, which becomes the default employee id when no id
            // argument is passed.
            var activeUserEmployeeId = user.IsAuthenticated ? user.EmployeeId : -1;
            // Keeps this default when Arguments is null, because only the Arguments branch reads
            // an access-control value.
            var timesheetAccessControl = TimesheetsAccessControl.AllowedCrUdOwnNotes;

            if (Arguments != null)
            {
                _weekIndex = Arguments.GetInt(CompanyWeekIndexKey, 0);
                _employeeId = Arguments.GetInt(EmployeeIdKey, activeUserEmployeeId);
                _canMoveForward = Arguments.GetBoolean(CanMoveForwardKey, true);
                _canMoveBack = Arguments.GetBoolean(CanMoveBackKey, true);
                _canEditEmployee = Arguments.GetBoolean(CanEditEmployeeKey, false);
                // The stored int is cast straight back to the enum, with the same default as above
                // when the key is absent.
                timesheetAccessControl = (TimesheetsAccessControl) Arguments.GetInt(TimesheetAccessControlKey, (int) TimesheetsAccessControl.AllowedCrUdOwnNotes);
            }
            else
            {
                _weekIndex = 0;
                _employeeId = activeUserEmployeeId;
                _canMoveForward = true;
                _canMoveBack = true;
                _canEditEmployee = false;
            }

            _forward = view.FindViewById<TextView>(Resource.Id.timeSheetsForwardActionView);
            _back = view.FindViewById<TextView>(Resource.Id.timeSheetsBackActionView);
            _noItemsIcon = view.FindViewById<TextView>(Resource.Id.timeSheetsNoItemsIconView);
            _header = view.FindViewById<TextView>(Resource.Id.timeSheetsHeaderView);

            _regularTime = view.FindViewById<TextView>(Resource.Id.dayTotalRegularView);
            _breakTime = view.FindViewById<TextView>(Resource.Id.dayTotalBreakView);
            _overTime = view.FindViewById<TextView>(Resource.Id.dayTotalOvertimeView);
            _doubleTime = view.FindViewById<TextView>(Resource.Id.dayTotalDoubletimeView);
            _timeOff = view.FindViewById<TextView>(Resource.Id.dayTotalTimeOffView);
            _totalTime = view.FindViewById<TextView>(Resource.Id.dayTotalTotalView);

            _noItemsLbl = view.FindViewById<TextView>(Resource.Id.timeSheetsNoItemsLabelView);
            var list = view.FindViewById<RecyclerView>(Resource.Id.timeSheetsListView);
            _noItemsLayout = view.FindViewById<RelativeLayout>(Resource.Id.timeSheetsNoItemsLayout);
            _swipeRefresh = view.FindViewById<SwipeRefreshLayout>(Resource.Id.timeSheetsSwipeRefresh);
            _noItemsRefreshBtn = view.FindViewById<Button>(Resource.Id.timeSheetsButtonNoItemsRefresh);

            // The edit flag and access control are fixed when the adapter is created. Changing
            // them later requires a new adapter.
            _timeSheetAdapter = new TimeSheetsIndexRecyclerAdapter(this, _canEditEmployee, timesheetAccessControl);
            list.SetLayoutManager(new LinearLayoutManager(Context));
            list.SetAdapter(_timeSheetAdapter);
            // Removes any earlier scroll listeners, so the FAB listener added below is the only
            // one attached.
            list.ClearOnScrollListeners();

            // FAB
            _addTimeBtn = Activity.FindViewById<Google.Android.Material.FloatingActionButton.FloatingActionButton>(Resource.Id.fabAddBtn);
            // The FAB belongs to the activity layout, not this page. Android keeps a single click
            // listener per view, so the most recent page to create its view receives FAB taps.
            _addTimeBtn.SetOnClickListener(this);

            if (_canEditEmployee)
            {
                // Only pages that allow editing tie list scrolling to the FAB.
                list.AddOnScrollListener(new FabOnScrollListener(_addTimeBtn));
            }

            _back.SetOnClickListener(this);
            _forward.SetOnClickListener(this);

            _back.Clickable = _forward.Clickable = true;

            _swipeRefresh.SetOnRefreshListener(this);
            _noItemsRefreshBtn.SetOnClickListener(this);

            var reg = view.FindViewById<TextView>(Resource.Id.timeSheetsRegularHeaderView);
            reg.Text = LocalizedStrings.Reg.ToUpper();

            var brk = view.FindViewById<TextView>(Resource.Id.timeSheetsBreakHeaderView);
            brk.Text = LocalizedStrings.Break.ToUpper();

            var ot = view.FindViewById<TextView>(Resource.Id.timeSheetsOvertimeHeaderView);
            ot.Text = LocalizedStrings.Ot.ToUpper();

            var dt = view.FindViewById<TextView>(Resource.Id.timeSheetsDoubletimeHeaderView);
            dt.Text = LocalizedStrings.Dt.ToUpper();

            var timeOff = view.FindViewById<TextView>(Resource.Id.timeSheetsTimeOffHeaderView);
            timeOff.Text = LocalizedStrings.Off.ToUpper();

            var total = view.FindViewById<TextView>(Resource.Id.timeSheetsTotalHeaderView);
            total.Text = LocalizedStrings.Total.ToUpper();

            // Read here rather than per load, so SetData can show the icons without touching
            // Resources.
            _material_no_wifi = Resources?.GetString(Resource.String.material_no_wifi) ?? "";
            _material_list = Resources?.GetString(Resource.String.material_list) ?? "";

            // The first load passes forceReload false through to the timesheet service, and the
            // adapter is not cleared.
            SetData(false);
        }

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_timesheets, container, false);
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();

            _reportingService.LowMemory(nameof(TimeSheetsIndexPageFragment));
        }

        /// <summary>
        /// Interface methods cannot return Task, hence async void. AddTime catches its own
        /// exceptions, so none escape into the UI loop.
        /// </summary>
        async void View.IOnClickListener.OnClick(View v)
        {
            switch (v.Id)
            {
                case Resource.Id.fabAddBtn:
                    await AddTime();
                    break;

                case Resource.Id.timeSheetsButtonNoItemsRefresh:
                    SetData(true);
                    break;

                case Resource.Id.timeSheetsBackActionView:
                case Resource.Id.timeSheetsForwardActionView:
                    // The pager lives in the activity, so moving one item either way shows the
                    // neighbouring week's page. The flags stop movement past the first or last
                    // allowed week even though the arrow stays clickable.
                    var viewPager = Activity?.FindViewById<ViewPager2>(Resource.Id.timeSheetsViewPager);
                    if (viewPager != null)
                    {
                        if (v.Id == Resource.Id.timeSheetsBackActionView && _canMoveBack)
                        {
                            viewPager.SetCurrentItem(viewPager.CurrentItem - 1, true);
                        }
                        else if (v.Id == Resource.Id.timeSheetsForwardActionView && _canMoveForward)
                        {
                            viewPager.SetCurrentItem(viewPager.CurrentItem + 1, true);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks the Timesheets permission for the shown employee before opening the add screen.
        /// Any failure is reported and shown as a short toast instead of propagating.
        /// </summary>
        private async Task AddTime()
        {
            // A detached fragment has no Context, so neither the intent nor a toast could be
            // built.
            if (Context == null)
            {
                return;
            }

            try
            {
                _reportingService.Event("Create Timesheet Shift button tapped");

                var isPermitted = await _employeeService.IsPermitted(Feature.Timesheets, _employeeId);
                // A denied permission shows a dialog and stops here; the edit activity is never
                // started.
                if (!isPermitted)
                {
                    Dialogs.SimpleAlert(Activity, LocalizedStrings.NotPermitted,
                            LocalizedStrings.YoureNotPermittedToPerformThisAction, null)
                        .Show();
                    return;
                }

                var intent = EditActivity.GetTimeSheetAddIntent(Context, _employeeId);
                StartActivity(intent);
            }
            catch (Exception exc)
            {
                _reportingService.HandledException(exc);
                if (Context != null)
                {
                    Toast.MakeText(Context,
                            LocalizedStrings.SorryAnErrorOccurred,
                            ToastLength.Short)
                        ?.Show();
                }
            }
        }

        /// <summary>
        /// Swaps the list for the placeholder. With hasNoConnection true it also hides the arrows
        /// and totals and stops the user from swiping the pager; with false it re-enables pager
        /// swiping. SetData restores the hidden controls after a later successful load.
        /// </summary>
        private void ShowNoItemsLayout(string buttonText, string labelText, string imageText, bool hasNoConnection)
        {
            _swipeRefresh.Visibility = ViewStates.Gone;

            // Populate and show the no items layout
            _noItemsLayout.Visibility = ViewStates.Visible;
            _noItemsLbl.Text = labelText;
            _noItemsRefreshBtn.Text = buttonText;
            _noItemsIcon.Text = imageText;

            if (hasNoConnection)
            {
                _back.Visibility = ViewStates.Gone;
                _header.Text = LocalizedStrings.NoConnectionAvailable;
                _forward.Visibility = ViewStates.Gone;


                _regularTime.Visibility = ViewStates.Gone;
                _breakTime.Visibility = ViewStates.Gone;
                _overTime.Visibility = ViewStates.Gone;
                _doubleTime.Visibility = ViewStates.Gone;
                _timeOff.Visibility = ViewStates.Gone;
                _totalTime.Visibility = ViewStates.Gone;
            }

            if (Activity != null)
            {
                var viewPager = Activity?.FindViewById<ViewPager2>(Resource.Id.timeSheetsViewPager);
                if (viewPager != null)
                {
                    viewPager.UserInputEnabled = !hasNoConnection;
                }
            }
        }

        /// <summary>
        /// forceReload clears the current rows first and is passed to the service call. Without an
        /// authenticated user nothing changes, including the spinner.
        /// </summary>
        private void SetData(bool forceReload)
        {
            var user = _funcUser();
            if (user is not AuthenticatedUser authUser) return;

            // The lambda is posted to the UI thread. Its awaits resume on that thread's
            // synchronization context, so the view updates after the fetch also run there.
            Activity.RunOnUiThread(async void () =>
            {
                // Recorded before any early return, so OnNetworkStatusChange compares against the
                // state this load actually saw.
                _networkConnected = _networkMonitor.CurrentStatus.HasConnection;

                // The FAB is offered only when editing is allowed and a connection exists;
                // otherwise it fades out.
                if (_canEditEmployee && _networkConnected)
                {
                    _addTimeBtn.FadeIn(1000, 100);
                }
                else
                {
                    _addTimeBtn.FadeOut(100, 100);
                }

                // Show the no connection layout if network connection is unavailable
                if (!_networkConnected)
                {
                    ShowNoItemsLayout(LocalizedStrings.TryAgain, LocalizedStrings.NoConnectionAvailable,
                        _material_no_wifi, true);
                    return;
                }

                try
                {
                    // Shows the list with its spinner while loading, replacing any placeholder
                    // from an earlier call.
                    _header.Text = LocalizedStrings.LoadingDotDotDot;
                    _noItemsLayout.Visibility = ViewStates.Gone;
                    _swipeRefresh.Visibility = ViewStates.Visible;
                    _swipeRefresh.Refreshing = true;

                    // Clearing first keeps rows from a previous load off screen while the forced
                    // fetch runs.
                    if (forceReload)
                    {
                        _timeSheetAdapter.Clear();
                    }

                    async Task<TimeSheetModel> GetData()
                    {
                        return await _timesheetService.GetTimesheet(_employeeId, _weekIndex, forceReload);
                    }

                    // Moves the service call onto a thread-pool thread, so the UI thread is not
                    // blocked while it runs.
                    var timesheet = await Task<TimeSheetModel>.Run(GetData);

                    // A null result counts as a failure. Passing true hides the arrows and totals,
                    // the same as the offline case.
                    if (timesheet == null)
                    {
                        ShowNoItemsLayout(
                            LocalizedStrings.Refresh,
                            LocalizedStrings.SorryWeCouldntRetrieveYourTimesheetsPleaseTryAgainLater,
                            _material_list,
                            true);
                        return;
                    }

                    // Restores what an earlier no-connection placeholder hid, following the page's
                    // movement flags.
                    _back.Visibility = _canMoveBack ? ViewStates.Visible : ViewStates.Gone;
                    _forward.Visibility = _canMoveForward ? ViewStates.Visible : ViewStates.Gone;

                    _regularTime.Visibility = ViewStates.Visible;
                    _breakTime.Visibility = ViewStates.Visible;
                    _overTime.Visibility = ViewStates.Visible;
                    _doubleTime.Visibility = ViewStates.Visible;
                    _timeOff.Visibility = ViewStates.Visible;
                    _totalTime.Visibility = ViewStates.Visible;

                    var employeeSettings = authUser.Employee;
                    var startFormatted =
                        new VelraNia.Locale.DateTimeLocale.CSDateTimeLocale(timesheet.Start.DateTime,
                                employeeSettings.DateTimeFormat, false, false)
                            .FormattedAs(_selectedWeekFormat);

                    var endFormatted =
                        new VelraNia.Locale.DateTimeLocale.CSDateTimeLocale(timesheet.End.DateTime,
                                employeeSettings.DateTimeFormat, false, false)
                            .FormattedAs(_selectedWeekFormat);

                    // For a week from start S to end E, the header reads "S ― E", each date
                    // formatted with _selectedWeekFormat.
                    _header.Text = $"{startFormatted} ― {endFormatted}";

                    _regularTime.Text = GetDurationFormatted(timesheet.TotalMinutesRegular);
                    _breakTime.Text = GetDurationFormatted(timesheet.TotalMinutesBreak);
                    _overTime.Text = GetDurationFormatted(timesheet.TotalMinutesOvertime);
                    _doubleTime.Text = GetDurationFormatted(timesheet.TotalMinutesDoubletime);
                    _timeOff.Text = GetDurationFormatted(timesheet.TotalTimeOffMinutes);
                    _totalTime.Text = GetDurationFormatted(timesheet.TotalMinutesBillable);

                    // The totals are already filled when the placeholder appears. Passing false
                    // keeps the arrows and totals visible, so the user can still move to another
                    // week.
                    if (!timesheet.HasTimeAssociated)
                    {
                        ShowNoItemsLayout(
                            LocalizedStrings.Refresh,
                            LocalizedStrings.NoTimeForThisWeek,
                            _material_list,
                            false);
                        return;
                    }

                    await _timeSheetAdapter?.SetItems(timesheet.ClockEvents, timesheet.TimeOffRequests);
                }
                catch (Exception exc)
                {
                    // Any exception in loading or binding ends in the same placeholder as a null
                    // timesheet, is reported, and is shown as a long toast when a Context exists.
                    ShowNoItemsLayout(
                        LocalizedStrings.Refresh,
                        LocalizedStrings.SorryWeCouldntRetrieveYourTimesheetsPleaseTryAgainLater,
                        _material_list,
                        true);
                    _reportingService.HandledException(exc);
                    if (Context != null)
                    {
                        Toast.MakeText(Context, LocalizedStrings.SorryAnErrorOccurred, ToastLength.Long)?.Show();
                    }
                }
                finally
                {
                    // Runs after every path that entered the try, including its early returns, so
                    // the spinner never stays on after those.
                    _swipeRefresh.Refreshing = false;
                }
            });
        }

        /// <summary>
        /// Zero or negative minutes show a dash. For example, 90 minutes becomes a TimeSpan of 1
        /// hour 30 minutes, which the GetHourMinuteString extension turns into the text.
        /// </summary>
        private string GetDurationFormatted(int minutes)
        {
            if (minutes <= 0) return "―";

            var span = TimeSpan.FromMinutes(minutes);
            return span.GetHourMinuteString();
        }

        /// <summary>
        /// A pull-to-refresh always forces a reload, unlike the initial load.
        /// </summary>
        void SwipeRefreshLayout.IOnRefreshListener.OnRefresh()
        {
            SetData(true);
        }

        /// <summary>
        /// Reloads only when connectivity differs from what the last SetData recorded. For example,
        /// going offline on an offline page does nothing, while regaining connection triggers a
        /// load. SetData posts its own UI work, so calling it from here is fine.
        /// </summary>
        private void OnNetworkStatusChange(object? sender, EventArgs e)
        {
            if (_networkConnected != _networkMonitor.CurrentStatus.HasConnection)
            {
                SetData(false);
            }
        }
    }
}
