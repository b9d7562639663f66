/*
 * Schedules and cancels reminder notifications through an alarm manager. Behavior triggers, which
 * fire after time spent clocked in or on break, become one-shot alarms on the elapsed-since-boot
 * clock, shortened by the time already spent in that state. Calendar triggers become one-shot,
 * daily or weekly wall-clock alarms. Every alarm fires a broadcast PendingIntent at
 * ReminderNotificationBroadcastReceiver that carries a prebuilt Notification and an id derived
 * from the reminder Id, plus the weekday for weekly alarms. Cancelling rebuilds the same
 * PendingIntent from the same inputs so the alarm manager can match it. Failures are passed to the
 * reporting service and returned as false.
 */
namespace VelraNia.Mobile.Droid.Services.ReminderNotifications
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Android.App;
    using Android.Content;
    using Android.OS;

    using AndroidX.Core.App;

    using VelraNia.Mobile.Domain.Authentication;
    using ReminderConfiguration = VelraNia.Mobile.Domain.Configuration.ReminderConfiguration;
    using VelraNia.Mobile.Domain.Reminders;
    using VelraNia.Mobile.Droid.Services.Notifications;
    using VelraNia.Mobile.Services.Reminders;
    using VelraNia.Mobile.TimeTracking;
    using VelraNia.Mobile.TimeTracking.States;

    using Serilog;

    public class ReminderScheduler : IReminderSchedulingService
    {
        /// <summary>
        /// Invoked on each use rather than stored as a Context, so every PendingIntent is built
        /// with whatever context the function returns at that moment.
        /// </summary>
        private readonly Func<Context> _contextFunc;
        private readonly Func<User> _getUser;
        private readonly ReminderConfiguration _reminderConfiguration;
        private readonly IReportingService _reportingService;
        /// <summary>
        /// Indexed by employee id to get that employee's current state, which is ClockedInState or
        /// OnBreakState when a behavior reminder can apply.
        /// </summary>
        private readonly ITimeClock _timeClock;
        private readonly IAlarmManager _alarmManager;
        private readonly ILogger _logger;

        public ReminderScheduler(Func<Context> context, IReportingService reportingService, ITimeClock timeClock, Func<User> getUser, IAlarmManager alarmManager, VelraNia.Mobile.Domain.Configuration config, ILogger logger)
        {
            this._contextFunc = context;
            this._reportingService = reportingService;
            this._timeClock = timeClock;
            this._getUser = getUser;
            this._alarmManager = alarmManager;

            this._reminderConfiguration = config.Reminders;
            this._logger = logger;
        }

        /// <summary>
        /// UnScheduleReminderNotification already catches its own errors. This catch therefore
        /// covers failures in enumerating the sequence, which stops the loop at that point.
        /// </summary>
        public void RemoveAllReminderNotifications(IEnumerable<Reminder> scheduledReminders)
        {
            try
            {
                foreach (var sr in scheduledReminders)
                {
                    this.UnScheduleReminderNotification(sr);
                }
            }
            catch (Exception e)
            {
                this._reportingService.HandledException(e);
            }
        }

        public bool ScheduleReminderNotification(Reminder reminder)
        {
            // Each lambda delays building the PendingIntent so that the register method can choose
            // the date. One-shot and daily alarms pass null, and weekly alarms pass each weekday's
            // date. Trigger types other than these two are not scheduled and return false.
            switch (reminder.Trigger)
            {
                case BehaviorTrigger behaviorTriggerType:
                    return this.RegisterActionBasedReminder(behaviorTriggerType, (DateTime? dt) => this.GetNotifyPendingIntent(reminder, dt));
                case CalendarTrigger calendarTriggerType:
                    return this.RegisterCalendarBasedReminder(calendarTriggerType, (DateTime? dt) => this.GetNotifyPendingIntent(reminder, dt));
                default:
                    return false;
            }
        }

        public bool UnScheduleReminderNotification(Reminder reminder)
        {
            try
            {
                // An unknown trigger type throws here and lands in the catch below, so the caller
                // sees false and the error is reported.
                switch (reminder.Trigger)
                {
                    case CalendarTrigger _:
                        return this.CancelCalendarBasedReminder(reminder);
                    case BehaviorTrigger _:
                        return this.CancelAlarm(reminder);
                    default:
                        throw new NotImplementedException($"Invalid trigger type {reminder.Trigger.GetType()}");
                }
            }
            catch (Exception e)
            {
                this._reportingService.HandledException(e);
                return false;
            }
        }

        /// <summary>
        /// The cancel path must mirror the scheduling path. Non-repeating and daily reminders were
        /// registered with a null date, so one cancel covers them. Weekly reminders have one
        /// PendingIntent per selected weekday.
        /// </summary>
        private bool CancelCalendarBasedReminder(Reminder reminder)
        {
            // Check trigger and repeat settings and cancel accordingly
            var trigger = (CalendarTrigger) reminder.Trigger;
            if (!trigger.Repeats)
            {
                return this.CancelAlarm(reminder);
            }

            switch (trigger.RecurrenceType)
            {
                case CalendarTrigger.RecurrenceTypeDaily:
                    return this.CancelAlarm(reminder);
                case CalendarTrigger.RecurrenceTypeWeekly:
                    // The dates are recomputed from the current day. Only their DayOfWeek enters
                    // the request code, so they still match the intents created at scheduling
                    // time.
                    var notificationDates = this.GetDatesFromRepeatFlags(trigger.RepeatDays, trigger.TriggerDate);
                    foreach (var triggerDate in notificationDates)
                    {
                        this.CancelAlarm(reminder, triggerDate);
                    }

                    return true;
            }

            // A repeating trigger with an unrecognised recurrence type cancels nothing and returns
            // false.
            return false;
        }

        private bool CancelAlarm(Reminder reminder, DateTime? dateTime = null)
        {
            var pendingIntent = this.GetNotifyPendingIntent(reminder, dateTime);
            // The alarm manager removes any alarm whose PendingIntent matches this rebuilt one.
            // Cancelling the PendingIntent itself then invalidates it for any other holder.
            this._alarmManager.Cancel(pendingIntent);
            pendingIntent.Cancel();
            return true;
        }

        private bool RegisterActionBasedReminder(BehaviorTrigger trigger, Func<DateTime?, PendingIntent> getPendingIntent)
        {
            try
            {
                // totalMill is how long the employee has been in the state that the trigger
                // watches. It stays 0 for other BehaviorState values, so those schedule the full
                // delay.
                var currentUser = this._getUser.Invoke();
                var currentEmployeeState = this._timeClock[currentUser.EmployeeId];

                long totalMill = 0;

                DateTime now = DateTime.UtcNow;
                switch ((BehaviorState)trigger.BehaviorState)
                {
                    case BehaviorState.ClockedIn:
                        // If the employee is not in the watched state, no reminder applies and
                        // nothing is scheduled.
                        if (currentEmployeeState is ClockedInState clockedInState)
                        {
                            totalMill = (long)(now - clockedInState.Start).TotalMilliseconds;
                        }
                        else
                        {
                            return false;
                        }

                        break;
                    case BehaviorState.OnBreak:
                        if (currentEmployeeState is OnBreakState onBreakState)
                        {
                            totalMill = (long)(now - onBreakState.Start).TotalMilliseconds;
                        }
                        else
                        {
                            return false;
                        }

                        break;
                }

                // A reminder whose delay has passed by more than the configured buffer is dropped.
                // Within the buffer the offset below is negative, so the alarm time already lies
                // in the past. For example, with a delay of 1,800,000 ms, a 60 s buffer and
                // 1,830,000 ms elapsed, the offset is -30,000.
                if (totalMill > trigger.DelayMilliseconds + TimeSpan.FromSeconds(this._reminderConfiguration.TimeBufferSeconds).TotalMilliseconds)
                {
                    return false;
                }

                // ElapsedRealtime counts from boot and is unaffected by wall-clock changes. For
                // example, with a delay of 1,800,000 ms and 600,000 ms already clocked in, the
                // alarm fires 1,200,000 ms from now.
                this._alarmManager.SetOneTime(
                    AlarmType.ElapsedRealtimeWakeup,
                    SystemClock.ElapsedRealtime() + (trigger.DelayMilliseconds - totalMill),
                    getPendingIntent(null));

                return true;
            }
            catch (Exception ex)
            {
                this._reportingService.HandledException(ex);
                return false;
            }
        }

        private bool RegisterCalendarBasedReminder(CalendarTrigger trigger, Func<DateTime?, PendingIntent> getPendingIntent)
        {
            try
            {
                var calendar = this.GetCalendarInstance(trigger.TriggerDate);

                // no repeat
                if (!trigger.Repeats)
                {
                    DateTime dateTime = trigger.TriggerDate;
                    // A one-shot date up to two minutes in the past is still scheduled at that
                    // past time; anything older is rejected.
                    if (dateTime.AddMinutes(2) < DateTime.Now)
                    {
                        return false;
                    }

                    // RtcWakeup takes wall-clock milliseconds, which the Java Calendar produces
                    // from the date's local fields.
                    this._alarmManager.SetOneTime(
                        AlarmType.RtcWakeup,
                        calendar.TimeInMillis,
                        getPendingIntent(null));
                    return true;
                }

                return this.ScheduleRecurringReminder(trigger, getPendingIntent);
            }
            catch (Exception e)
            {
                this._reportingService.HandledException(e);
                return false;
            }
        }

        private bool ScheduleRecurringReminder(CalendarTrigger trigger, Func<DateTime?, PendingIntent> getPendingIntent)
        {
            try
            {
                switch (trigger.RecurrenceType)
                {
                    case CalendarTrigger.RecurrenceTypeDaily:
                        return this.ScheduleDailyTrigger(trigger, getPendingIntent);
                    case CalendarTrigger.RecurrenceTypeWeekly:
                        // An empty flag set schedules nothing. All seven days collapse into one
                        // daily alarm. Any other set gets one weekly alarm per day.
                        List<DateTime> notificationDates = this.GetDatesFromRepeatFlags(trigger.RepeatDays, trigger.TriggerDate).EmptyIfNull().ToList();
                        if (notificationDates.Count == 0)
                        {
                            return false;
                        }

                        if (notificationDates.Count == 7)
                        {
                            return this.ScheduleDailyTrigger(trigger, getPendingIntent);
                        }

                        foreach (var triggerDate in notificationDates)
                        {
                            var calendar = this.GetCalendarInstance(triggerDate);
                            // Each weekday gets its own PendingIntent because its date goes into
                            // the request code. Without that, each SetRepeating would replace the
                            // previous day's alarm.
                            this._alarmManager.SetRepeating(
                                AlarmType.RtcWakeup,
                                calendar.TimeInMillis,
                                AlarmManager.IntervalDay * 7,
                                getPendingIntent(triggerDate));
                        }

                        return true;
                    default:
                        // An unrecognised recurrence type falls out of the switch to the false
                        // return below.
                        this._logger.Warning("Unknown recurrance trigger setting used. No reminder scheduled");
                        break;
                }

                return false;
            }
            catch (Exception e)
            {
                this._reportingService.HandledException(e);
                return false;
            }
        }

        private bool ScheduleDailyTrigger(CalendarTrigger trigger, Func<DateTime?, PendingIntent> getPendingIntent)
        {
            var calendar = this.GetCalendarInstance(trigger.TriggerDate);

            // A start time already in the past is moved to today at the trigger's hour and minute,
            // with seconds cut to 0, or to tomorrow if that is also past. For example, a trigger
            // of 08:30 set last week gives tomorrow 08:30 when it is now 09:00, and today 08:30
            // when it is now 07:00.
            if (trigger.TriggerDate < DateTime.Now)
            {
                DateTime todayTriggerDateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, trigger.TriggerDate.Hour, trigger.TriggerDate.Minute, 0);
                if (todayTriggerDateTime < DateTime.Now)
                {
                    todayTriggerDateTime = todayTriggerDateTime.AddDays(1);
                }

                calendar = this.GetCalendarInstance(todayTriggerDateTime);
            }

            this._alarmManager.SetRepeating(
                AlarmType.RtcWakeup,
                calendar.TimeInMillis,
                AlarmManager.IntervalDay,
                getPendingIntent(null));
            return true;
        }

        private PendingIntent GetNotifyPendingIntent(Reminder reminder, DateTime? dateTime = null)
        {
            var notificationIntent = new Intent(this._contextFunc.Invoke(), typeof(ReminderNotificationBroadcastReceiver));
            // The same hash is both the notification id the receiver will get and the broadcast's
            // request code. This gives each reminder, or each reminder and weekday, its own
            // PendingIntent, and the same inputs later rebuild a matching one for cancellation.
            var hashCode = this.GetReminderHashCode(reminder, dateTime);
            notificationIntent.PutExtra("notification-id", hashCode);
            notificationIntent.PutExtra("reportingProperty", "Reminder");
            if (reminder.Trigger is CalendarTrigger calendarTrigger)
            {
                // Only the time of day is sent, as milliseconds since midnight. For example, 08:30
                // becomes 30,600,000.
                notificationIntent.PutExtra("reminder-date", (long)calendarTrigger.TriggerDate.TimeOfDay.TotalMilliseconds);
            }

            // With no message the notification has only a title. Otherwise it gets the text and an
            // expandable big-text body.
            if (string.IsNullOrEmpty(reminder.Message))
            {
                notificationIntent.PutExtra("notification", this.CreateNormalNotification(reminder));
            }
            else
            {
                notificationIntent.PutExtra("notification", this.CreateDescriptionalNotification(reminder));
            }

            var pendingIntent = PendingIntent.GetBroadcast(
                this._contextFunc.Invoke(),
                hashCode,
                notificationIntent,
                PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            return pendingIntent;
        }

        // Note: We should cover all hash properties in here so each notification schedule for a reminder
        // is different.
        private int GetReminderHashCode(Reminder reminder, DateTime? dateTime = null)
        {
            // A null date gives the reminder Id's hash alone. A date contributes only its
            // DayOfWeek, so any two dates on the same weekday give the same code, which lets
            // cancellation use recomputed dates.
            if (!dateTime.HasValue)
            {
                return reminder.Id.GetHashCode();
            }

            return reminder.Id.GetHashCode() ^ dateTime.Value.DayOfWeek.GetHashCode();
        }

        private Notification CreateNormalNotification(Reminder reminder)
        {
            // SetPriority(Max) ranks the notification on pre-channel Android. SetShowWhen(false)
            // hides the timestamp, which would otherwise show when the notification object was
            // built, not when the alarm fires.
            var notificationBuilder = new NotificationCompat.Builder(Application.Context, NotificationChannelService.ReminderNotificationChannelId)
                .SetContentTitle(reminder.Name)
                .SetSmallIcon(this.GetIcon())
                .SetContentIntent(this.GetResultPendingIntent())
                .SetPriority((int)NotificationPriority.Max)
                .SetShowWhen(false)
                .SetAutoCancel(true);

            return notificationBuilder.Build();
        }

        private Notification CreateDescriptionalNotification(Reminder reminder)
        {
            var notificationBuilder = new NotificationCompat.Builder(Application.Context, NotificationChannelService.ReminderNotificationChannelId)
                .SetContentTitle(reminder.Name)
                .SetContentText(reminder.Message)
                .SetSmallIcon(this.GetIcon())
                .SetContentIntent(this.GetResultPendingIntent())
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(reminder.Message))
                .SetPriority((int)NotificationPriority.Max)
                .SetShowWhen(false)
                .SetAutoCancel(true);

            return notificationBuilder.Build();
        }

        private Java.Util.Calendar GetCalendarInstance(DateTime triggerAtTime)
        {
            var calendar = Java.Util.Calendar.Instance;
            calendar.Set(Java.Util.CalendarField.Year, triggerAtTime.Year);
            // Java Calendar months run from 0, so a DateTime month of 3 (March) is stored as 2.
            calendar.Set(Java.Util.CalendarField.Month, triggerAtTime.Month - 1);
            calendar.Set(Java.Util.CalendarField.DayOfMonth, triggerAtTime.Day);
            calendar.Set(Java.Util.CalendarField.HourOfDay, triggerAtTime.Hour);
            calendar.Set(Java.Util.CalendarField.Minute, triggerAtTime.Minute);
            // Seconds are cleared so that the alarm lands on the minute. The calendar starts from
            // the current instant in the device's default time zone, and only the fields set here
            // change.
            calendar.Set(Java.Util.CalendarField.Second, 0);

            return calendar;
        }

        private int GetIcon()
        {
            // The same API-level icon choice as NotificationService, so reminders match the app's
            // other notifications.
            var icon = Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop ? Resource.Drawable.ic_shark_clock_white_notifcation : Resource.Mipmap.ic_cs_launcher;
            return icon;
        }

        private PendingIntent GetResultPendingIntent()
        {
            var resultIntent = new Intent(Application.Context, typeof(MainActivity));
            resultIntent.SetFlags(ActivityFlags.ResetTaskIfNeeded);
            resultIntent.PutExtra("reportingProperty", "Reminder");

            // Tapping a reminder opens MainActivity with reportingProperty "Reminder". Request
            // code 0 makes all reminders share this one activity PendingIntent.
            var resultPendingIntent = PendingIntent.GetActivity(
                Application.Context,
                0,
                resultIntent,
                PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            return resultPendingIntent;
        }

        private IEnumerable<DateTime> GetDatesFromRepeatFlags(RepeatDaysFlags flags, DateTime originalTriggerDate)
        {
            var now = DateTime.Now;
            now = now.Date;
            // Only the time of day of the original trigger is kept; it is applied to today's date
            // as the base for each weekday.
            var triggerTimeToday = now.Add(originalTriggerDate.TimeOfDay);

            return this.GetDaysOfWeekFromFlags(flags).Select(dow => this.GetNextOccurrance(triggerTimeToday, dow));
        }

        private IEnumerable<DayOfWeek> GetDaysOfWeekFromFlags(RepeatDaysFlags flags)
        {
            var lookup = new Dictionary<RepeatDaysFlags, DayOfWeek>
            {
                { RepeatDaysFlags.Sunday, DayOfWeek.Sunday },
                { RepeatDaysFlags.Monday, DayOfWeek.Monday },
                { RepeatDaysFlags.Tuesday, DayOfWeek.Tuesday },
                { RepeatDaysFlags.Wednesday, DayOfWeek.Wednesday },
                { RepeatDaysFlags.Thursday, DayOfWeek.Thursday },
                { RepeatDaysFlags.Friday, DayOfWeek.Friday },
                { RepeatDaysFlags.Saturday, DayOfWeek.Saturday },
            };

            foreach (var kvp in lookup)
            {
                // HasFlag tests each day on its own, so a combined value such as Monday | Friday
                // yields both days, and bits outside these seven are ignored.
                if (flags.HasFlag(kvp.Key))
                {
                    yield return kvp.Value;
                }
            }
        }

        private DateTime GetNextOccurrance(DateTime now, DayOfWeek target)
        {
            // DayOfWeek runs from Sunday = 0 to Saturday = 6. With now on a Wednesday (3), Monday
            // gives -2, so 7 is added to get 5 days. Wednesday itself gives 0 and stays today
            // unless that time has already passed, in which case it moves to next week.
            int daysUntilTarget = target - now.DayOfWeek;
            if (daysUntilTarget < 0 || (daysUntilTarget == 0 && now < DateTime.Now))
            {
                daysUntilTarget += 7;
            }

            return now.AddDays(daysUntilTarget);
        }
    }
}
