namespace VelraNia.Mobile.Droid.Receivers
{
    using System;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using VelraNia.Mobile.Domain;
    using VelraNia.Mobile.Interfaces;
    using VelraNia.Mobile.Services;
    using VelraNia.Mobile.Services.TimeTampering;
    using VelraNia.Mobile.UI;
    using Serilog;

    [BroadcastReceiver(Enabled = true, Exported = false, Permission = "android.permission.RECEIVE_BOOT_COMPLETED", Name = "com.phonegap.velrania.BootCompleteBroadcastReceiver")]
    [IntentFilter(new[] { Intent.ActionBootCompleted })]
    public class BootCompleteBroadcastReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // OnReceive runs on the main thread, so the work is moved to a background AsyncTask.
            var task = new UpdateAsyncTask();
            task.Execute();
        }

        private class UpdateAsyncTask : AsyncTask
        {
            protected override Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params)
            {
                this.InjectMethod();
                return 0;
            }

            [Inject]
            private void Update(TimeChangedService timeChangedService, IReportingService reportingService, INotificationService notificationService, Configuration config)
            {
                try
                {
                    // Elapsed time since boot restarts on reboot, so the time-change baseline is
                    // reset to the current UTC time.
                    timeChangedService.InitializeWithValue(DateTime.UtcNow);

                    // The reboot notification is sent only in the "local" environment.
                    if (config.Environment.Name == "local")
                    {
                        notificationService.SendLocalNotification(
                            LocalizedStrings.RebootDetected,
                            LocalizedStrings.TimeChangedDetectionFoundationReset);
                    }
                }
                catch (Exception e)
                {
                    // Failures are reported instead of thrown, so the background task ends
                    // normally.
                    reportingService.HandledException(e);
                }
            }
        }
    }
}
