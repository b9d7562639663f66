using System;
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Domain.Reminders;
using VelraNia.Mobile.Models.RecommendedReminders;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Reminders;

namespace VelraNia.Mobile.Core.Reminders
{
    /// <summary>
    /// Gives an employee a fresh set of reminders: either the models stored for them through
    /// SetDefaults, or the built-in set of four.
    /// </summary>
    public class ReminderDefaults : IReminderDefaults
    {
        #region Fields

        /// <summary>
        /// Static, so every instance shares one lock and establishing or setting defaults never
        /// interleave within this class.
        /// </summary>
        private static readonly object _opLock = new object();
        private readonly IReminderService _reminderService;
        private readonly IKeyValueStore _kvs;
        private readonly IDomainMapper<Domain.Reminders.Reminder, ReminderModel> _mapper;
        private readonly ILocalizedStrings _localizedStrings;

        #endregion

        #region Constructor

        public ReminderDefaults(IReminderService reminderService, IKeyValueStore kvs, IDomainMapper<Domain.Reminders.Reminder, ReminderModel> mapper, ILocalizedStrings localizedStrings)
        {
            _reminderService = reminderService;
            _kvs = kvs;
            _mapper = mapper;
            _localizedStrings = localizedStrings;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Replaces all of the employee's reminders with defaults, then records that the employee
        /// was established. If any delete or save throws, the flag is not written.
        /// </summary>
        void IReminderDefaults.EstablishDefaultsForEmployee(int employeeId)
        {
            lock (_opLock)
            {
                // Purging first keeps defaults from piling on an earlier set; calling this twice
                // still leaves one set.
                PurgeExisting(employeeId);
                EstablishRecomendedDefaults(employeeId);
                var key = $"reminders:employee-established:{employeeId}";
                _kvs.Set(key, true);
            }
        }

        /// <summary>
        /// Stored under the key EstablishRecomendedDefaults reads; this affects only the next
        /// EstablishDefaultsForEmployee, not reminders already saved.
        /// </summary>
        void IReminderDefaults.SetDefaults(int employeeId, IEnumerable<ReminderModel> defaults)
        {
            lock (_opLock)
            {
                var key = $"reminders:defaults:{employeeId}";
                _kvs.SetObject(key, defaults);
            }
        }

        private void EstablishRecomendedDefaults(int employeeId)
        {
            var key = $"reminders:defaults:{employeeId}";
            // Null when nothing was stored; null or empty falls back to the built-in defaults.
            var defaultModels = _kvs.GetObject<ReminderModel[]>(key, null);

            IEnumerable<Domain.Reminders.Reminder> defaults = null;
            if (defaultModels.IsNullOrEmpty())
            {
                // ToArray runs the iterator once, so every reminder and trigger is built before
                // any save.
                defaults = GetInAppDefaults(employeeId).ToArray();
            }
            else
            {
                // Lazy, so each model is mapped as the loop reaches it. The mapper leaves
                // EmployeeId unset, and SaveReminder rejects zero.
                defaults = defaultModels.Select(model =>
                {
                    var reminder = _mapper.MapToEntity(model);
                    reminder.EmployeeId = employeeId;
                    return reminder;
                });
            }

            foreach (var reminder in defaults)
            {
                _reminderService.SaveReminder(reminder);
            }
        }

        /// <summary>
        /// Deletes each stored reminder of the employee together with its trigger; returns at once
        /// when there are none.
        /// </summary>
        private void PurgeExisting(int employeeId)
        {
            var existing = _reminderService.GetEmployeeReminders(employeeId);
            if (existing.IsNullOrEmpty())
            {
                return;
            }

            foreach (var reminder in existing)
            {
                _reminderService.DeleteReminder(reminder);
            }
        }

        /// <summary>
        /// Built-in defaults: a weekday 8am calendar reminder and three behavior reminders, all
        /// created disabled until behavior is set.
        /// </summary>
        private IEnumerable<Domain.Reminders.Reminder> GetInAppDefaults(int employeeId)
        {
            //Should not include Sunday and Saturday
            var defaultFlags = RepeatDaysFlags.Monday |
                               RepeatDaysFlags.Tuesday |
                               RepeatDaysFlags.Wednesday |
                               RepeatDaysFlags.Thursday |
                               RepeatDaysFlags.Friday;

            //clock in reminder (weekdays), at 8am a day
            var clockInReminder = new Domain.Reminders.Reminder
            {
                Name = _localizedStrings.GetStringFromResource("ClockIn"),
                Message = _localizedStrings.GetStringFromResource("DontForgetToClockInToday"),
                EmployeeId = employeeId,
                CreatedDate = DateTime.UtcNow
            };

            //Start break reminder. activates when employee has been working for 4 hours, and should take a break
            var startBreakReminder = new Domain.Reminders.Reminder
            {
                Name = _localizedStrings.GetStringFromResource("TakeBreak"),
                Message = _localizedStrings.GetStringFromResource("YouveBeenWorkingForAbout4HoursTimeForABreak"),
                EmployeeId = employeeId,
                // slight adjustment from above clockInReminder for 
                // concurrent access issues in PendingNotifications
                CreatedDate = DateTime.UtcNow.AddSeconds(1)
            };

            // Delays in milliseconds: 4 hours is 14,400,000, 30 minutes is 1,800,000, 8 hours is
            // 28,800,000.
            var endBreakReminder = new Domain.Reminders.Reminder
            {
                Name = _localizedStrings.GetStringFromResource("EndBreak"),
                Message = _localizedStrings.GetStringFromResource("YouveBeenOnBreakForAHalfAnHour"),
                EmployeeId = employeeId,
                // slight adjustment from above startBreakReminder for 
                // concurrent access issues in PendingNotifications
                CreatedDate = DateTime.UtcNow.AddSeconds(2)
            };

            //clock out reminder. should work for 8 hours a day, and should clock out
            var clockOutReminder = new Domain.Reminders.Reminder
            {
                Name = _localizedStrings.GetStringFromResource("ClockOut"),
                Message = _localizedStrings.GetStringFromResource("YouveWorkedAbout8HoursSoFarDontForgetToClockOutWhenYoureFinished"),
                EmployeeId = employeeId,
                // slight adjustment from above endBreakReminder for 
                // concurrent access issues in PendingNotifications
                CreatedDate = DateTime.UtcNow.AddSeconds(3)
            };

            //We don't want it to start immediately on creation as behavior wont have started yet
            clockInReminder.Trigger = new CalendarTrigger
            {
                ReminderId = clockInReminder.Id,
                Enabled = false, //Dont enable until behavior set
                Filters = FilterFlags.Clock,
                RecurrenceType = CalendarTrigger.RecurrenceTypeWeekly,
                RepeatDays = defaultFlags,
                TriggerDate = DateTime.Now.Date.AddHours(8)
            };

            //We don't want it to start immediately on creation as behavior wont have started yet
            startBreakReminder.Trigger = new BehaviorTrigger
            {
                ReminderId = startBreakReminder.Id,
                Enabled = false, //Dont enable until behavior set
                BehaviorState = (int)EmployeeState.Working,
                DelayMilliseconds = (long)TimeSpan.FromHours(4).TotalMilliseconds,
            };

            //We don't want it to start immediately on creation as behavior wont have started yet
            endBreakReminder.Trigger = new BehaviorTrigger
            {
                ReminderId = endBreakReminder.Id,
                Enabled = false, //Dont enable until behavior set
                BehaviorState = (int)EmployeeState.OnBreak,
                DelayMilliseconds = (long)TimeSpan.FromMinutes(30).TotalMilliseconds,
            };

            //We don't want it to start immediately on creation as behavior wont have started yet
            clockOutReminder.Trigger = new BehaviorTrigger
            {
                ReminderId = clockOutReminder.Id,
                Enabled = false, //Dont enable until behavior set
                BehaviorState = (int)EmployeeState.Working,
                DelayMilliseconds = (long)TimeSpan.FromHours(8).TotalMilliseconds,
            };

            // Each trigger copies ReminderId while the reminder Id is still unset;
            // SaveReminderTrigger sets it to the Id assigned on save.
            yield return clockInReminder;
            yield return startBreakReminder;
            yield return endBreakReminder;
            yield return clockOutReminder;
        }

        #endregion
    }
}
