/*
 * Detects device clock changes by comparing how far wall-clock time moved with how far time since
 * boot moved. OnInitialize subscribes to the TimeChangedService change stream if one is
 * registered. For a signed-in user with a saved baseline, CompareTimeDifferences measures the gap.
 * When the gap reaches the configured threshold, the change is reported, one ClockEventTimeChange
 * row is stored per clock event in the current time clock state, and the new baseline is saved.
 */
using Autofac;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.TimeTampering;
using Serilog;
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using System.Reactive.Linq;

namespace VelraNia.Mobile.Core.Handlers
{
    /// <summary>
    /// Defines and orchestrates the functionality around time change monitoring.
    /// </summary>
    public class TimeChangedHandler : ApplicationHandler
    {
        readonly Func<User> _userDel;
        readonly IDataAccess<ClockEventTimeChange> _clockEventTimeChangeDataAccess;
        readonly ILogger _logger;
        readonly IReportingService _reportingService;
        readonly ITimeClock _timeClock;

        /// <summary>
        /// Set only in OnInitialize, and the change handler that uses it is subscribed only after
        /// it is assigned.
        /// </summary>
        TimeChangedService _timeChangedService;
        readonly TimeSpan _timeChangeThreshold;

        public TimeChangedHandler(Func<User> userDel, IDataAccess<ClockEventTimeChange> clockEventTimeChangeDataAccess, ILogger logger, IReportingService reporting, ITimeClock timeClock, Configuration config)
        {
            _userDel = userDel;
            _clockEventTimeChangeDataAccess = clockEventTimeChangeDataAccess;
            _logger = logger;
            _reportingService = reporting;
            _timeClock = timeClock;

            // The config value is in minutes; for example, 5 gives a five-minute threshold.
            _timeChangeThreshold = TimeSpan.FromMinutes(config.TimeChangeThresholdMinutes);
        }

        public override void OnInitialize(IComponentContext context)
        {
            if (context.TryResolve(out TimeChangedService timeChangedService))
            {
                _timeChangedService = timeChangedService;
                timeChangedService?.DeviceTimeChanges.Subscribe(OnTimeChangeDetected);
            }
            else
            {
                _logger.Warning($"TimeChangeHandler is NOT subscribed to service. Please inject a {nameof(TimeChangedService)} to activate this handler");
            }
        }

        void OnTimeChangeDetected(DateTime newDateTime)
        {
            _logger.Verbose("Responding to time change");

            var user = _userDel();
            if (!user.IsAuthenticated)
            {
                return;
            }

            // Without a saved boot time, timestamp and time zone there is no baseline to compare,
            // so nothing happens.
            if (_timeChangedService.HasPreviousTimeChangedInfo(out TimeSpan lastSystemBootTime,
                out DateTime lastDateTimeStamp, out string lastTimeZoneId))
            {
                CompareTimeDifferences(lastSystemBootTime, lastDateTimeStamp, lastTimeZoneId,
                    newDateTime, user);
            }
        }

        void CompareTimeDifferences(TimeSpan lastSystemBootTime, DateTime lastDateTimeStamp, string lastTimeZoneId,
            DateTime newDateTime, User user)
        {
            var timeDiffBetweenNow = newDateTime - lastDateTimeStamp;

            var newSystemBootTime = _timeChangedService.GetTimeSinceBoot();
            var timeSinceLastChecked = newSystemBootTime - lastSystemBootTime;

            // The delta is the wall-clock elapsed time minus the since-boot elapsed time. For
            // example, last stamp 10:00 and new 10:30 give 30 min; if uptime grew 5 min, the delta
            // is 25 min, which passes a 10 min threshold. A backwards change gives a negative
            // delta, and its absolute value is what gets tested.
            var timeCompareDelta = timeDiffBetweenNow - timeSinceLastChecked;

            // Measure our threshold
            if (TimeSpan.FromMilliseconds(Math.Abs(timeCompareDelta.TotalMilliseconds)) < _timeChangeThreshold)
            {
                return;
            }

            _logger.Information("Relevant Time Changed Occurred - Delta: {0}", timeCompareDelta);

            _reportingService.Event("Relevant Time Change", new Dictionary<string, string>
            {
                {"Delta", timeCompareDelta.ToString() },
                {"TimeZone", lastTimeZoneId }
            });

            AttachTimeDifferences(timeCompareDelta, user);

            // The baseline is replaced only when the threshold is met, so smaller changes keep
            // being measured from the older baseline.
            _timeChangedService.SaveTimeChangedInfo(newSystemBootTime, newDateTime);
        }

        /// <summary>
        /// Every ClockEventEmployeeState in the current context gets a row, not only the acting
        /// user's. Each row is stamped with the acting user's id and the current local time zone,
        /// while the reported event carries the previous time zone.
        /// </summary>
        void AttachTimeDifferences(TimeSpan delta, User user)
        {
            var tzId = TimeZoneInfo.Local.Id;

            var clockEventIds = _timeClock.CurrentContext.CurrentState
                .OfType<ClockEventEmployeeState>()
                .ToList()
                .EmptyIfNull()
                .Select(state => state.ClockEvent.LocalId);

            var clockEventTimeChanges = clockEventIds
                .Select(clockEventId => new ClockEventTimeChange
                {
                    LocalClockEventId = clockEventId,
                    Delta = delta,
                    TimeZoneId = tzId,
                    ActingEmployeeId = user.EmployeeId
                });

            if (!clockEventTimeChanges.IsNullOrEmpty())
            {
                _clockEventTimeChangeDataAccess.InsertAll(clockEventTimeChanges);

                // Attempt to get server info for this change
                Task.Run(async () => {
                    await _timeClock.ReloadAsync(Mobile.TimeTracking.ContextEventType.Diagnostic);
                });
            }
        }
    }
}
