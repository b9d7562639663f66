/*
 * Keeps local reminder notifications in line with who is signed in and what time clock state they
 * are in. After OnInitialize confirms a scheduling service exists, it subscribes to four streams:
 * sign-in/sign-out transitions, changed reminders, deleted reminders, and time clock context
 * events filtered down to real state changes for the current user. The sign-in, change and context
 * paths decide through ShouldScheduleReminderNotifcation whether to schedule or unschedule each
 * reminder, and they store the outcome with SetReminderScheduled. The deleted-reminder and
 * sign-out paths only remove notifications. EstablishDefaultReminders is called at start-up when a
 * user is signed in, and again on each sign-in.
 */
using Autofac;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Domain.Reminders;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Reminders;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using Serilog;
using System;
using System.Linq;
using System.Reactive.Linq;

namespace VelraNia.Mobile.Core.Handlers
{
    /// <summary>
    /// Handler to monitor time clock events, watch for certain state changes & schedule related
    /// notifications
    /// </summary>
    public class ReminderHandler : ApplicationHandler
    {
        /// <summary>
        /// Optional. When it is null, OnInitialize logs a warning and returns before any
        /// subscription is made, so none of the handlers below ever run.
        /// </summary>
        readonly IReminderSchedulingService _schedulingService;
        readonly IReminderService _reminderService;
        readonly IReminderDefaults _reminderDefaults;
        /// <summary>
        /// Invoked on every use rather than cached, so each check sees whoever is signed in at that
        /// moment.
        /// </summary>
        readonly Func<User> _getUser;
        readonly ITimeClock _timeClock;
        readonly IReportingService _reportingService;
        readonly ILogger _logger;
        readonly IKeyValueStore _kvs;

        public ReminderHandler(
            IReminderService reminderService,
            IReminderDefaults reminderDefaults,
            Func<User> getUser,
            ITimeClock timeClock,
            IReportingService reporting,
            ILogger logger,
            IKeyValueStore kvs,
            IReminderSchedulingService schedulingService = null)
        {
            _schedulingService = schedulingService;
            _reminderService = reminderService;
            _reminderDefaults = reminderDefaults;
            _getUser = getUser;
            _timeClock = timeClock;
            _reportingService = reporting;
            _logger = logger;
            _kvs = kvs;
        }

        public override void OnInitialize(IComponentContext context)
        {
            // Dont' continue if we dont have required dependency
            if (_schedulingService == null)
            {
                context.Resolve<ILogger>().Warning("Reminder handler NOT initialized. Missing scheduling service dependency.");
                return;
            }

            // Scan folds the user stream into (previous, current) pairs, seeded with the user read
            // at start-up. For example, if a user is signed in at start-up and a signed-out user
            // then arrives, the pair differs in IsAuthenticated and OnUserChanged runs. A repeated
            // signed-in user is dropped.
            var userObservable = context.Resolve<IObservable<User>>();
            var user = _getUser();
            if (user.IsAuthenticated)
            {
                // Defaults are set up here for a user already signed in at start-up, because the
                // transition stream only fires when the sign-in state changes.
                EstablishDefaultReminders(user.EmployeeId);
            }

            // Magic to detect only when a logg-in event or logout event occurs. Will be 
            // called when logged-out -> logged-in or logged-in -> logged-out.
            userObservable
                .Scan((Prior: (User)new UnauthenticatedUser(), CurUser: user), (prior, newUser) => { return (Prior: prior.CurUser, CurUser: newUser); })
                .Where(data => data.Prior.IsAuthenticated != data.CurUser.IsAuthenticated)
                .Select(data => data.CurUser)
                .Subscribe(OnUserChanged);

            // Changed and deleted reminders are handled whichever employee they belong to. The
            // scheduling decision always uses the signed-in user's state.
            _reminderService.ChangedReminders.Subscribe(OnReminderChanged);

            _reminderService.DeletedReminders.Subscribe(OnReminderDeleted);

            // Seed for the context Scan: the signed-in employee's state at start-up, or null when
            // nobody is signed in.
            EmployeeState employeeState = user.IsAuthenticated
                ? _timeClock.CurrentContext[user.EmployeeId]
                : null;

            // Each context event is paired with the previous one. The user is re-read every time,
            // so a sign-out turns Current into null. For example, ClockedInState followed by
            // OnBreakState passes the filter, while ClockedInState followed by another
            // ClockedInState is dropped.
            _timeClock.ContextEvent
                .Scan((Prior: (EmployeeState)null, Current: employeeState), (prior, newContext) =>
                {
                    var currentUser = _getUser();
                    return currentUser.IsAuthenticated
                        ? (Prior: prior.Current, Current: newContext.Context[currentUser.EmployeeId])
                        : (Prior: prior.Current, Current: (EmployeeState)null);
                })
                .Where(data =>
                {
                    // Events with no state or no employee are dropped, and this drops every event
                    // while nobody is signed in.
                    if (data.Current?.Employee == null)
                    {
                        return false;
                    }

                    // If user logged in we want this to trigger.
                    if (data.Prior == null && data.Current != null)
                    {
                        return true;
                    }

                    // Only the concrete state class is compared, so changes within the same state
                    // type don't cause a reschedule.
                    return data.Prior.GetType() != data.Current.GetType();
                })
                .Select(data => data.Current)
                .Subscribe(OnContextChange);
        }

        /// <summary>
        /// Called for every changed reminder. Unlike RescheduleReminders, it calls
        /// ScheduleReminderNotification even when the reminder is already flagged as scheduled,
        /// then stores the outcome.
        /// </summary>
        void OnReminderChanged(Reminder reminder)
        {
            _logger.Information("Reminder handler responding to reminder changed: {reminder}", reminder);

            if (reminder == null)
            {
                return;
            }

            try
            {
                // Null when signed out, which makes ShouldScheduleReminderNotifcation return false
                // and sends the reminder down the unschedule branch.
                var employeeState = GetEmployeeState();

                bool isScheduled = false;
                if (ShouldScheduleReminderNotifcation(reminder, employeeState))
                {
                    // The request will silently fail if the schedule service has not
                    // received permission for notifications
                    isScheduled = _schedulingService.ScheduleReminderNotification(reminder);
                }
                else
                {
                    // The stored flag is the negation of the unschedule result: true from
                    // UnScheduleReminderNotification stores false, and false stores true.
                    isScheduled = !_schedulingService.UnScheduleReminderNotification(reminder);
                }
                _reminderService.SetReminderScheduled(reminder.Id, isScheduled);
            }
            catch (Exception ex)
            {
                // An unknown employee state type throws ArgumentException from the state mapping
                // and lands here, before SetReminderScheduled, so the stored flag stays unchanged.
                _reportingService.HandledException(ex);
                _logger.Error(ex, "Error in reminder handler");
            }
        }

        void OnReminderDeleted(Reminder reminder)
        {
            _logger.Debug("Reminder handler responding to reminder deleted: {reminder}", reminder);

            if (reminder == null)
            {
                return;
            }

            // Only the notification is removed; no scheduled flag is written for the deleted
            // reminder.
            _schedulingService.UnScheduleReminderNotification(reminder);
        }

        /// <summary>
        /// Runs only on sign-in/sign-out transitions. Sign-in sets up defaults, then reschedules
        /// against the employee's current state (skipped if that state is null). Sign-out removes
        /// every notification the reminder service reports as scheduled, without rewriting their
        /// flags.
        /// </summary>
        void OnUserChanged(User user)
        {
            _logger.Debug("Reminder responding to user change: {user}", user);

            EmployeeState empState = null;
            if (user.IsAuthenticated)
            {
                empState = _timeClock.CurrentContext[user.EmployeeId];
                EstablishDefaultReminders(user.EmployeeId);
                RescheduleReminders(empState);
            }
            else
            {
                var reminders = _reminderService.GetScheduledReminders();
                _schedulingService.RemoveAllReminderNotifications(reminders);
            }
        }

        /// <summary>
        /// Rules in order: a null state or a disabled trigger gives false. A BehaviorTrigger needs
        /// its BehaviorState to equal the current state's id. A CalendarTrigger with
        /// FilterFlags.None always gives true; otherwise the current state's flag must be set in
        /// its filters. Any other trigger type gives true. For example, filters ClockedIn|OnBreak
        /// give true for an OnBreakState and false for a ClockedOutState.
        /// </summary>
        bool ShouldScheduleReminderNotifcation(Reminder reminder, EmployeeState employeeState)
        {
            bool ShouldScheduleBehaviorTrigger(BehaviorTrigger bt)
            {
                int currentBehState = GetBehaviorStateId(employeeState);
                return bt.BehaviorState == currentBehState;
            }

            bool ShouldScheduleTriggerWithFilters(FilterFlags filters)
            {
                // We don't want to schedule reminders when DISABLED.
                // DISABLED bool check handled further up of ReminderTrigger class
                if (filters == FilterFlags.None)
                {
                    return true;
                }

                var filterState = GetTriggerFilterStateId(employeeState);
                return filters.HasFlag(filterState);
            }

            if (employeeState == null)
            {
                return false;
            }

            if (!reminder.Trigger.Enabled)
            {
                return false;
            }

            // Since the base reminder is agnostic, we will perform logic based on the
            // appropriate type
            switch (reminder.Trigger)
            {
                case BehaviorTrigger bt:
                    return ShouldScheduleBehaviorTrigger(bt);

                case CalendarTrigger ct:
                    return ShouldScheduleTriggerWithFilters(ct.Filters);
            }

            return true;
        }

        void OnContextChange(EmployeeState empState)
        {
            _logger.Debug("Reminder handler responding to context change.");
            RescheduleReminders(empState);
        }

        /// <summary>
        /// Sets the flag of every reminder for the employee. A reminder already flagged as
        /// scheduled is left alone when it still qualifies, and one that doesn't qualify is always
        /// unscheduled. Each reminder has its own try/catch, so a failure is reported (not logged)
        /// and the loop moves on.
        /// </summary>
        void RescheduleReminders(EmployeeState employeeState)
        {
            if (employeeState == null)
            {
                return;
            }

            // NOTE: Not checking for negative numbers or -1 because will only schedule if found
            // in the db, otherwise will remove scheduling

            // Check to see if if any reminders need to be scheduled
            var empReminders = _reminderService.GetEmployeeReminders(employeeState.Employee.EmployeeId);
            foreach (var reminder in empReminders)
            {
                try
                {
                    bool isScheduled = false;
                    if (ShouldScheduleReminderNotifcation(reminder, employeeState))
                    {
                        // We only want schedule if not scheduled because scheduling could change
                        // the scheduled CONTENT or 'when-it-will-be-scheduled' content
                        isScheduled = reminder.IsScheduled;
                        if (!reminder.IsScheduled)
                        {
                            isScheduled = _schedulingService.ScheduleReminderNotification(reminder);
                        }
                    }
                    else
                    {
                        isScheduled = !_schedulingService.UnScheduleReminderNotification(reminder);
                    }
                    _reminderService.SetReminderScheduled(reminder.Id, isScheduled);
                }
                catch (Exception ex)
                {
                    _reportingService.HandledException(ex);
                }
            }
        }

        EmployeeState GetEmployeeState()
        {
            var user = _getUser();
            if (!user.IsAuthenticated)
            {
                return null;
            }
            return _timeClock.CurrentContext[user.EmployeeId];
        }

        /// <summary>
        /// Maps the concrete state class to the BehaviorState value that is compared with
        /// BehaviorTrigger.BehaviorState. Any other class throws, and both callers catch it.
        /// </summary>
        int GetBehaviorStateId(EmployeeState employeeState)
        {
            switch (employeeState)
            {
                case ClockedInState _:
                    return (int)BehaviorState.ClockedIn;
                case ClockedOutState _:
                    return (int)BehaviorState.ClockedOut;
                case OnBreakState _:
                    return (int)BehaviorState.OnBreak;
            }
            throw new ArgumentException($"Employee state {employeeState} not known.");
        }

        /// <summary>
        /// Flag counterpart of GetBehaviorStateId, used for CalendarTrigger filters. Unmatched
        /// classes throw the same way.
        /// </summary>
        FilterFlags GetTriggerFilterStateId(EmployeeState employeeState)
        {
            switch (employeeState)
            {
                case ClockedInState _:
                    return FilterFlags.ClockedIn;
                case ClockedOutState _:
                    return FilterFlags.ClockedOut;
                case OnBreakState _:
                    return FilterFlags.OnBreak;
            }
            throw new ArgumentException($"Employee state {employeeState} not known.");
        }

        /// <summary>
        /// Using the key value stores, lets us know if this employee has had previous reminders created
        /// </summary>
        void EstablishDefaultReminders(int employeeId)
        {
            // For employee 42 the key is "reminders:employee-established:42".
            const string REMINDERS_ESTABLISHED_KVS_KEY_FORMAT = "reminders:employee-established:{0}";

            string remkvsKey = string.Format(REMINDERS_ESTABLISHED_KVS_KEY_FORMAT, employeeId);
            // A missing key reads as false, so defaults are requested. This method only reads the
            // key and never writes it.
            bool isEstablished = _kvs.GetBoolean(remkvsKey, false);
            if (isEstablished)
            {
                return;
            }
            
            _reminderDefaults.EstablishDefaultsForEmployee(employeeId);
        }
    }
}
