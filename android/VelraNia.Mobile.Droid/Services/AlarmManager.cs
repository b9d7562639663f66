namespace VelraNia.Mobile.Droid.Services
{
    using System;
    using Android.App;
    using Android.Content;

    /// <summary>
    /// Set lets the system defer or batch the alarm, so one-time alarms may fire late.
    /// </summary>
    public class AlarmManager15 : IAlarmManager
    {
        private readonly Func<Context> _contextFunc;
        private AlarmManager _alarmManager;

        public AlarmManager15(Func<Context> contextFunc)
        {
            _contextFunc = contextFunc;
            // The context is read once here; the func is not called again.
            _alarmManager = (AlarmManager)this._contextFunc().GetSystemService(Context.AlarmService);
        }

        public void Cancel(PendingIntent pendingIntent)
        {
            this._alarmManager.Cancel(pendingIntent);
        }

        public void SetOneTime(AlarmType alarmType, long triggerAtMillis, PendingIntent operation)
        {
            _alarmManager.Set(alarmType, triggerAtMillis, operation);
        }

        public void SetRepeating(AlarmType alarmType, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            this._alarmManager.SetRepeating(alarmType, triggerAtMillis, intervalMillis, operation);
        }
    }

    public class AlarmManager23 : IAlarmManager
    {
        private readonly Func<Context> _contextFunc;
        private AlarmManager _alarmManager;

        public AlarmManager23(Func<Context> contextFunc)
        {
            _contextFunc = contextFunc;
            _alarmManager = (AlarmManager)this._contextFunc().GetSystemService(Context.AlarmService);
        }

        public void Cancel(PendingIntent pendingIntent)
        {
            this._alarmManager.Cancel(pendingIntent);
        }

        public void SetOneTime(AlarmType alarmType, long triggerAtMillis, PendingIntent operation)
        {
            // SetExactAndAllowWhileIdle fires at the requested time even in Doze; it exists only
            // from API 23.
            _alarmManager.SetExactAndAllowWhileIdle(alarmType, triggerAtMillis, operation);
        }

        public void SetRepeating(AlarmType alarmType, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            // Repeating alarms behave the same in both classes; only one-time alarms differ.
            this._alarmManager.SetRepeating(alarmType, triggerAtMillis, intervalMillis, operation);
        }
    }
}
