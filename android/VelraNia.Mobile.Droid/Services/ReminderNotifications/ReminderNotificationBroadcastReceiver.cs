namespace VelraNia.Mobile.Droid.Services.ReminderNotifications
{
    using Android.App;
    using Android.Content;

    /// <summary>
    ///     Receives the reminder alarms that <see cref="ReminderScheduler"/> sets and shows the notification each one
    ///     carries, built by the scheduler on the reminders notification channel.
    /// </summary>
    [BroadcastReceiver(Exported = false)]
    public class ReminderNotificationBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // A broadcast without a notification extra is dropped silently.
            var notification = intent?.GetParcelableExtra("notification") as Notification;
            if (notification == null)
            {
                return;
            }

            var manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            // Id defaults to 0; the scheduler's hash is used, so each new firing replaces the
            // previous notification of that reminder.
            manager.Notify(intent.GetIntExtra("notification-id", 0), notification);
        }
    }
}
