/*
 * Posts local Android notifications for forced clock-outs, general messages, GPS fence arrival at
 * a job and leaving a job, and shows toasts. Each notification method follows the same sequence.
 * It gets the system NotificationManager, builds an Intent for MainActivity tagged with a
 * "reportingProperty" extra and wraps it in a PendingIntent. It then picks a small icon by API
 * level, builds the notification on a channel id from NotificationChannelService, and calls Notify
 * with an integer id. The id differs by method: a fixed 9000 for forced clock-out, a
 * caller-supplied or random id for general messages, and random ids for both GPS notifications.
 */
namespace VelraNia.Mobile.Droid.Services.Notifications
{
    using System;

    using Android.App;
    using Android.Content;
    using Android.Graphics;
    using Android.OS;

    using AndroidX.Core.App;

    using VelraNia.Mobile.Interfaces;
    using VelraNia.Mobile.UI;

    public class NotificationService : INotificationService
    {
        void INotificationService.SendLocalForcedClockOutNotification(string message)
        {
            // The same fixed value is both the PendingIntent request code and the notification id.
            // A later forced clock-out therefore replaces the earlier notification instead of
            // stacking beside it.
            int id = 9000;
            var notificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

            Intent resultIntent = new Intent(Application.Context, typeof(MainActivity));
            // ResetTaskIfNeeded brings an existing app task forward rather than always starting
            // fresh when the notification is tapped.
            resultIntent.SetFlags(ActivityFlags.ResetTaskIfNeeded);
            resultIntent.PutExtra("reportingProperty", "Clock Out");

            // UpdateCurrent makes an existing matching PendingIntent take this call's extras.
            // Immutable keeps the receiver of the PendingIntent from changing the wrapped intent.
            PendingIntent resultPendingIntent = PendingIntent.GetActivity(Application.Context, id, resultIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var bigTextStyle = new NotificationCompat.BigTextStyle();
            bigTextStyle.BigText(message);

            var largeIcon = BitmapFactory.DecodeResource(Application.Context.Resources, Resource.Mipmap.ic_cs_launcher);
            // Lollipop and later get the white clock drawable as the small icon. Older versions
            // fall back to the launcher mipmap.
            var icon = Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop ? Resource.Drawable.ic_shark_clock_white_notifcation : Resource.Mipmap.ic_cs_launcher;

            // The channel sets the importance on API 26+. SetPriority(Max) is what ranks the
            // notification on older versions that ignore channels.
            var notificationBuilder = new NotificationCompat.Builder(Application.Context, NotificationChannelService.ForceClockedOutChannelId)
                .SetContentTitle(LocalizedStrings.ClockedOut)
                .SetContentText(message)
                .SetSmallIcon(icon)
                .SetLargeIcon(largeIcon)
                .SetPriority((int)NotificationPriority.Max)
                .SetContentIntent(resultPendingIntent)
                .SetAutoCancel(true)
                .SetStyle(bigTextStyle);

            var notification = notificationBuilder.Build();
            notificationManager.Notify(id, notification);
        }

        void INotificationService.SendLocalNotification(string title, string message, string reportingProperty, int? id)
        {
            var notificationManager = Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;

            Intent resultIntent = new Intent(Application.Context, typeof(MainActivity));
            resultIntent.SetFlags(ActivityFlags.ResetTaskIfNeeded);
            resultIntent.PutExtra("reportingProperty", reportingProperty);

            // Request code 0 with UpdateCurrent means that intents differing only in extras
            // resolve to one shared PendingIntent. Its reportingProperty becomes whatever the most
            // recent caller passed.
            PendingIntent resultPendingIntent = PendingIntent.GetActivity(Application.Context, 0, resultIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var bigTextStyle = new NotificationCompat.BigTextStyle();
            bigTextStyle.BigText(message);

            var icon = Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop ? Resource.Drawable.ic_shark_clock_white_notifcation : Resource.Mipmap.ic_cs_launcher;

            // No SetContentText is called, so the message reaches the notification only through
            // the BigTextStyle set above.
            var notificationBuilder = new NotificationCompat.Builder(Application.Context, NotificationChannelService.MessageChannelId)
                .SetContentTitle(title)
                .SetSmallIcon(icon)
                .SetContentIntent(resultPendingIntent)
                .SetAutoCancel(true)
                .SetStyle(bigTextStyle);

            //if the id is null, we will just come up with a random one
            if (!id.HasValue)
            {
                // Next(1, int.MaxValue) returns a value from 1 to int.MaxValue - 1, so a generated
                // id is never 0.
                id = new Random().Next(1, int.MaxValue);
            }

            var notification = notificationBuilder.Build();
            // Posting with an id that is already showing replaces that notification. Callers that
            // pass the same id on purpose update one entry.
            notificationManager.Notify(id.Value, notification);
        }

        void INotificationService.SendGPSFenceNotification(string title, string message, int jobId)
        {
            var notificationManager = Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;

            Intent resultIntent = new Intent(Application.Context, typeof(MainActivity));
            resultIntent.SetFlags(ActivityFlags.ResetTaskIfNeeded);

            //Associate the intent with the job assocation
            resultIntent.PutExtra("associationType", "Job");
            // The job id travels as a string extra, paired with associationType "Job" so that
            // MainActivity can open that job.
            resultIntent.PutExtra("associationId", $"{jobId}");
            resultIntent.PutExtra("reportingProperty", "On Site");

            // SingleTop with ClearTop delivers the intent to an existing MainActivity and removes
            // activities above it. NewTask lets the activity start from the notification's
            // non-activity context.
            resultIntent.AddFlags(ActivityFlags.SingleTop);
            resultIntent.AddFlags(ActivityFlags.ClearTop);
            resultIntent.AddFlags(ActivityFlags.NewTask);

            //Setup random ID here for now
            int rndId = new Random().Next(1, int.MaxValue);

            // The random request code gives each fence notification its own PendingIntent. Without
            // it, two notifications would share one intent and the later jobId would overwrite the
            // earlier one.
            PendingIntent resultPendingIntent = PendingIntent.GetActivity(Application.Context, rndId, resultIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var icon = Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop ? Resource.Drawable.ic_shark_clock_white_notifcation : Resource.Mipmap.ic_cs_launcher;

            var notificationBuilder = new NotificationCompat.Builder(Application.Context, NotificationChannelService.GeofenceNotificationChannelId)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(icon)
                .SetContentIntent(resultPendingIntent)
                .SetAutoCancel(true);

            var notification = notificationBuilder.Build();
            // The same random value serves as request code and notification id, so each arrival
            // shows as a separate notification.
            notificationManager.Notify(rndId, notification);
        }

        ///<inheritdoc />
        public void SendLocalJobCustomerNotification(string title, string message, string parentType, string associationID, string commentID)
        {
            throw new NotSupportedException();
        }

        public void ShowToast(string message, bool shortNotice = true)
        {
            // The toast is posted only when the plugin reports a current activity; with none, the
            // null-conditional skips it and nothing is shown.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity?.RunOnUiThread(() =>
            {
                // shortNotice selects Toast's short or long duration; the default of true gives
                // the short one.
                Android.Widget.Toast.MakeText(Application.Context, message, shortNotice ? Android.Widget.ToastLength.Short : Android.Widget.ToastLength.Long).Show();
			});
        }

        ///<inheritdoc />
        public void SendGpsLeftJobNotification(string title, string message)
        {
            var notificationManager = Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;

            Intent resultIntent = new Intent(Application.Context, typeof(MainActivity));
            resultIntent.SetFlags(ActivityFlags.ResetTaskIfNeeded);

            // "notificationType" marks this as a left-job tap for MainActivity. Unlike the arrival
            // notification, it carries no job association.
            resultIntent.PutExtra("notificationType", "LeftJob");
            resultIntent.PutExtra("reportingProperty", "Left Job");

            resultIntent.AddFlags(ActivityFlags.SingleTop);
            resultIntent.AddFlags(ActivityFlags.ClearTop);
            resultIntent.AddFlags(ActivityFlags.NewTask);

            // Request code 0 means this PendingIntent resolves to the same one as other
            // request-code-0 intents with equal action and flags, with the extras replaced by this
            // call.
            PendingIntent resultPendingIntent = PendingIntent.GetActivity(Application.Context, 0, resultIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            var icon = Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop ? Resource.Drawable.ic_shark_clock_white_notifcation : Resource.Mipmap.ic_cs_launcher;

            // Departures post on the same geofence channel as arrivals, so the user controls both
            // with one channel setting.
            var notificationBuilder = new NotificationCompat.Builder(Application.Context, NotificationChannelService.GeofenceNotificationChannelId)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(icon)
                .SetContentIntent(resultPendingIntent)
                .SetAutoCancel(true);

            //Setup random ID here for now
            int rndId = new Random().Next(1, int.MaxValue);

            var notification = notificationBuilder.Build();
            notificationManager.Notify(rndId, notification);
        }
    }
}
