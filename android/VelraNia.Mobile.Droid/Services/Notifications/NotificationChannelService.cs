/*
 * Registers the app's six Android notification channels and exposes their ids as constants, which
 * the notification builders in NotificationService and ReminderScheduler pass to
 * NotificationCompat.Builder. Each channel property builds a new NotificationChannel with a
 * user-visible name, an importance and a description. The constructor hands all six to the system
 * NotificationManager. Registration happens only on Android 8.0 (API 26) and later, because
 * earlier versions have no channels and the compat builder does not use the id there.
 */
namespace VelraNia.Mobile.Droid.Services.Notifications
{
    using Android.App;
    using Android.OS;

    using VelraNia.Mobile.Domain;

    public class NotificationChannelService : INotificationChannelService
    {
        /// <summary>
        /// These ids are the keys the system stores each channel's user settings under. On API 26+
        /// a notification posted with an id that was never registered is not shown, so every
        /// builder must use one of these constants.
        /// </summary>
        public const string GeofenceNotificationChannelId = "geofence_channel";
        public const string MessageChannelId = "message_channel";
        public const string ActiveClockEventChannelId = "active_clock_channel";
        public const string ForceClockedOutChannelId = "force_clocked_out_channel";
        public const string ReminderNotificationChannelId = "reminder_noification_channel";
        public const string CommentNotificationChannelId = "comment_noification_channel";

        /// <summary>
        /// Expression-bodied, so each read returns a new channel object that is not yet registered.
        /// Only the constructor's pass gives these objects to the system.
        /// </summary>
        public NotificationChannel GeofenceNotificationChannel => new NotificationChannel(GeofenceNotificationChannelId, "GPSFence", NotificationImportance.Default)
        {
            Description = "Notifications when entering or leaving a job with a GPSFence registered by your company",
        };

        public NotificationChannel MessageChannel => new NotificationChannel(MessageChannelId, "Messages and Reminders", NotificationImportance.Default)
        {
            Description = "Schedule changes, reminders, and other general messages",
        };

        /// <summary>
        /// Low importance keeps the ongoing clocked-in notification silent. The forced clock-out
        /// and reminder channels below use Max instead, so they alert more strongly.
        /// </summary>
        public NotificationChannel ActiveClockEventChannel => new NotificationChannel(ActiveClockEventChannelId, "Clocked In", NotificationImportance.Low)
        {
            Description = "An ongoing notification that shows when you're clocked in to easily clock out or start and end breaks",
        };

        public NotificationChannel ForceClockedOutChannel => new NotificationChannel(ForceClockedOutChannelId, "Automatically Clocked Out", NotificationImportance.Max)
        {
            Description = "Notifications that show when your time has been ended from an admin, maximum time has occurred (23 hours), or you have disabled location services on your phone when required to have it on for clocking in",
        };

        /// <summary>
        /// Private visibility shows this notification on a secure lock screen but hides its content
        /// there.
        /// </summary>
        public NotificationChannel RemindersNotificationChannel => new NotificationChannel(ReminderNotificationChannelId, "Reminders", NotificationImportance.Max)
        {
            LockscreenVisibility = NotificationVisibility.Private,
            Description = "Notification that shows reminders that you have set through user settings",
        };

        public NotificationChannel CommentsNotificationChannel => new NotificationChannel(CommentNotificationChannelId, "Comments", NotificationImportance.Default)
        {
            Description = "Notifications related to comments on jobs or customers you follow or where people mention you.",
        };

        public NotificationChannelService()
        {
            // BuildVersionCodes.O is API 26. NotificationChannel and CreateNotificationChannel are
            // not available below it.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // Create the notification channel
                var notificationManager = (NotificationManager)Application.Context.GetSystemService(Android.Content.Context.NotificationService);
                this.CreateOrUpdateChannel(notificationManager, this.GeofenceNotificationChannel);
                this.CreateOrUpdateChannel(notificationManager, this.MessageChannel);
                this.CreateOrUpdateChannel(notificationManager, this.ActiveClockEventChannel);
                this.CreateOrUpdateChannel(notificationManager, this.ForceClockedOutChannel);
                this.CreateOrUpdateChannel(notificationManager, this.RemindersNotificationChannel);
                this.CreateOrUpdateChannel(notificationManager, this.CommentsNotificationChannel);
            }
        }

        /// <summary>
        /// Registering an id that already exists does not add a second channel, so running the
        /// constructor more than once still leaves one channel per id.
        /// </summary>
        private void CreateOrUpdateChannel(NotificationManager notificationManager, NotificationChannel channel)
        {
            notificationManager.CreateNotificationChannel(channel);
        }
    }
}
