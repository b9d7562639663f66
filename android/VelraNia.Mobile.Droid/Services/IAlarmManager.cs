namespace VelraNia.Mobile.Droid.Services
{
    using Android.App;

    /// <summary>
    /// Alarm operations the reminder scheduler calls; each trigger time is in milliseconds on the
    /// clock its alarm type selects.
    /// </summary>
    public interface IAlarmManager
    {
        void Cancel(PendingIntent pendingIntent);

        void SetOneTime(AlarmType alarmType, long triggerAtMillis, PendingIntent operation);

        void SetRepeating(AlarmType alarmType, long triggerAtMillis, long intervalMillis, PendingIntent operation);
    }
}
