/*
 * Drives the clock-in screen. When the view appears, it subscribes to four view event streams and
 * fills in today's worked total and whether the timeline button is visible. A clock-in press asks
 * the view to check location permission using the signed-in user's permission flags. The status
 * the view reports back, together with the location service state and a once-only stored flag,
 * decides whether to go to the job picker or show an optional or mandatory permission primer.
 * Navigation is delegated to the callbacks in ClockInViewParams. Subscriptions are released and
 * nulled when the view completes, so a later appearance subscribes again.
 */
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Services.ClockEvents;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.TimeTracking;
using System;
using System.Threading.Tasks;
using DomainAuthentication = VelraNia.Mobile.Domain.Authentication.User;
using VelraNia.Mobile.UI.TimeTracking.Permissions;
using VelraNia.Mobile.UI.TimeTracking.ClockIn.Views;
using System.Reactive.Linq;
using VelraNia.Mobile.UI.TimeTracking.Attachments.Models;
using System.Linq;
using VelraNia.Mobile.Services.Authentication;

namespace VelraNia.Mobile.UI.TimeTracking.ClockIn
{
    public class ClockInViewDriver : ViewDriver<IClockInView>
    {
        private readonly Func<DomainAuthentication> _getUser;
        private readonly ClockInViewParams _clockInViewParams;
        private readonly ILocationService _locationService;
        private readonly IKeyValueStore _keyValueStore;
        private readonly ITimeClock _timeClock;
        private readonly IClockEventService _clockEventService;
        private readonly IReportingService _reportingService;
        
        /// <summary>
        /// A null field means not currently subscribed; OnViewAppearedAsync and OnViewCompleted
        /// rely on this to pair each subscribe with one dispose.
        /// </summary>
        private IDisposable _clockInPressed;
        private IDisposable _helpViewPressed;
        private IDisposable _locationPermissionStatus;
        private IDisposable _timelineBtnTapObs;

        public ClockInViewDriver(ClockInViewParams clockInViewParams,
                                 Func<DomainAuthentication> getUser,
                                 ILocationService locationService,
                                 IKeyValueStore keyValueStore,
                                 IClockInView clockInView,
                                 ITimeClock timeClock,
                                 IClockEventService clockEventService,
                                 IReportingService reportingService)
        {
            _clockInViewParams = clockInViewParams;
            _getUser = getUser;
            _locationService = locationService;
            _keyValueStore = keyValueStore;
            _timeClock = timeClock;
            _clockEventService = clockEventService;
            _reportingService = reportingService;

            SetView(clockInView);
        }

        protected override async Task OnViewAppearedAsync(IClockInView view)
        {
            // The ?? keeps a repeated appearance from adding a second handler; if the view is null
            // the field stays null and the next appearance tries again.
            _timelineBtnTapObs = _timelineBtnTapObs ?? view?.OnTimelineBtnTapped.Subscribe(OnTimelineBtnTapped);
            _clockInPressed = _clockInPressed ?? view?.ClockInPressed.Subscribe(OnClockInPressed);
            _helpViewPressed = _helpViewPressed ?? view?.OnHelpTextTapped.Subscribe(OnHelpViewPressed);
            _locationPermissionStatus = _locationPermissionStatus ?? view?.LocationPermissionStatus.Subscribe(OnReceiveLocationPermissionStatus);
            await SetDefaultViews();
        }

        protected override void OnViewCompleted()
        {
            // Nulling after disposing is what lets the ?? checks in OnViewAppearedAsync subscribe
            // again on the next appearance.
            _clockInPressed?.Dispose();
            _clockInPressed = null;

            _locationPermissionStatus?.Dispose();
            _locationPermissionStatus = null;

            _helpViewPressed?.Dispose();
            _helpViewPressed = null;

            _timelineBtnTapObs?.Dispose();
            _timelineBtnTapObs = null;
        }

        private async Task SetDefaultViews() 
        {
            // Only an authenticated user gets a total and timeline state; for anyone else the view
            // is left untouched.
            if (_getUser.Invoke() is AuthenticatedUser user)
            {
                var dailyTotal = GetDailyTotalText();
                var events = await _clockEventService.GetClockEventsForTimeline(user.EmployeeId);
                var hasClockEvents = events.Any();
                // An empty total hides the today's-total row, so any time under one minute shows
                // nothing.
                View?.ShowTodaysTotal(!string.IsNullOrEmpty(dailyTotal), dailyTotal);
                // The timeline button is shown only when the employee has at least one clock
                // event.
                View?.ShowTimelinebutton(hasClockEvents);
            }
        }

        private string GetDailyTotalText()
        {
            if(!(_getUser.Invoke() is AuthenticatedUser user))
            {
                return string.Empty;
            }

            var employeeId = user.EmployeeId;
            // The employee's current clock state is read from the time clock's context and passed
            // back so the daily duration accounts for it.
            var employeeState = _timeClock.CurrentContext[employeeId];
            var duration = _timeClock.GetDailyDurationForEmployee(employeeId, employeeState);

            // Examples: 30 seconds gives an empty string; 45 minutes (TotalHours 0.75) uses the
            // minute format with 45; 2 h 5 min uses the hour-minute format with 2 and 5.
            if(duration.TotalMinutes < 1)
            {
                return string.Empty;
            }
            else if(duration.TotalHours < 1)
            {
                return string.Format(LocalizedStrings.TodaysTotalMinute, duration.Minutes);
            }
            else
            {
                return string.Format(LocalizedStrings.TodaysTotalHourMinute, duration.Hours, duration.Minutes);
            }
        }

        private void OnTimelineBtnTapped(object sender)
        {
            _clockInViewParams.TimelineBtnTapped();
        }

        private void OnClockInPressed(object sender)
        {
            // Without an authenticated user or with null permissions the press is ignored;
            // otherwise the view's answer comes back through LocationPermissionStatus into
            // OnReceiveLocationPermissionStatus.
            if (_getUser.Invoke() is AuthenticatedUser authenticatedUser && authenticatedUser.Permissions != null)
            {
                View.CheckLocationPermission(authenticatedUser.Permissions.LocationServicesRequired, authenticatedUser.Permissions.GpsTrakEnabled);
            }
        }

        private void OnHelpViewPressed(object sender)
        {
            _clockInViewParams.ProceedToHelpView();
        }

        private void OnReceiveLocationPermissionStatus(bool locationPermissionIsEnabled)
        { 
            // Permission granted, service on and location optional goes straight to the job
            // picker.
            if(_getUser.Invoke() is AuthenticatedUser user && user.Permissions != null)
            {
                if(locationPermissionIsEnabled && _locationService.CurrentlyEnabled && !user.Permissions.LocationServicesRequired)
                {
                    _clockInViewParams.ProceedToJobPicker();
                }
                else if(!_keyValueStore.GetBoolean("ClockInViewLocationPermission") && !user.Permissions.LocationServicesRequired)
                {
                    if(!locationPermissionIsEnabled || !_locationService.CurrentlyEnabled)
                    {
                        ReportLocationPrimerDisplay();
                        // The flag is stored before the primer opens, so the optional primer
                        // appears at most once for this store; afterwards the final else lets the
                        // user continue without location.
                        _keyValueStore.Set("ClockInViewLocationPermission", true);
                        _clockInViewParams.ShowPermissionPrimer(PermissionType.LocationOptional);
                    }
                }
                else if(user.Permissions.LocationServicesRequired)
                {
                    if(!locationPermissionIsEnabled || !_locationService.CurrentlyEnabled)
                    {
                        ReportLocationPrimerDisplay();
                        _clockInViewParams.ShowPermissionPrimer(PermissionType.LocationMandatory);
                    }
                    else
                    {
                        _clockInViewParams.ProceedToJobPicker();
                    }
                }
                else
                {
                    _clockInViewParams.ProceedToJobPicker();
                }
            }
        }

        /// <summary>
        /// Records that a location primer was displayed; both primer branches call this just before
        /// showing it.
        /// </summary>
        private void ReportLocationPrimerDisplay()
        {
            _reportingService.Event("Location Services Prompt at Clock In", new System.Collections.Generic.Dictionary<string, string>
                {
                    { "Type", "Time Clock Clock In Workflow" }
                });
        }
    }

    /// <summary>
    /// The caller supplies these navigation callbacks. The driver invokes them without null checks,
    /// so each must be set before its matching event can fire.
    /// </summary>
    public class ClockInViewParams 
    {
        public Action ProceedToJobPicker { get; set; }
        public Action<PermissionType> ShowPermissionPrimer { get; set; }
        public Action ProceedToHelpView { get; set; }
        public Action TimelineBtnTapped { get; set; }
    }
}
