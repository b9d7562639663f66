using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI;
using Serilog;
using VelraNia.Mobile.Extensions;
using static VelraNia.Mobile.Droid.Services.ActiveClockNotification.ActiveClockNotificationBuilder;

namespace VelraNia.Mobile.Droid.Services.ActiveClockNotification
{
    /// <summary>
    /// Not exported, so only this app's pending intents reach it. The filter lists the three
    /// notification actions.
    /// </summary>
    [BroadcastReceiver(Exported = false)]
    [IntentFilter(new[] { ClockOutAction, StartBreakAction, EndBreakAction })]
    public class ActionBroadcastReceiver : BroadcastReceiver
    {
        // Android constructs receivers itself, so these are filled in by ServiceInjector on the
        // first broadcast.
        [Inject]
        private ITimeClock _timeClock { get; set; }

        [Inject]
        private IReportingService _reportingService { get; set; }

        [Inject]
        private IEmployeeService _employeeService { get; set; }

        public override void OnReceive(Context context, Intent intent)
        {
            if (intent == null || intent.Action == null)
            {
                return;
            }

            // Null _timeClock means injection has not run yet, so it runs only once per instance.
            if (_timeClock == null)
            {
                ServiceInjector.InjectProperties(this);
            }

            var manager = (NotificationManager)context.GetSystemService(Service.NotificationService);
            var notification = GetInProgressNotification(context, "...");
            // Same id as the clock notification, so this replaces it right away while the action
            // runs.
            manager.Notify(NotificationId, notification);

            // Runs on the thread pool and is not awaited, so OnReceive returns at once. Errors are
            // reported inside RunAction.
            RunAction(intent.Action).Ignore();
        }

        private Task RunAction(string action)
        {
            return Task.Run(async () =>
            {
                try
                {
                    var user = _employeeService?.User;
                    if (user == null)
                    {
                        return;
                    }

                    var state = _timeClock[user.EmployeeId];

                    if (state == null)
                    {
                        return;
                    }

                    // Each action runs only when the state matches it. A tap on a stale
                    // notification does nothing.
                    switch (action)
                    {
                        case ClockOutAction when state is ClockEventEmployeeState clockEventEmployeeState:
                            await _timeClock.ClockOut(clockEventEmployeeState, null);
                            break;
                        case StartBreakAction when state is ClockedInState clockedInState:
                            await _timeClock.StartBreak(clockedInState);
                            break;
                        case EndBreakAction when state is OnBreakState onBreakState:
                            await _timeClock.EndBreak(onBreakState);
                            break;
                    }

                }
                catch (Exception ex)
                {
                    _reportingService.HandledException(ex);
                }
            });
        }

        private Notification GetInProgressNotification(Context ctx, string title)
        {
            // An indeterminate progress bar shows that work is in progress.
            var builder = new NotificationCompat.Builder(ctx, Channels.ActiveClockChannel)
                .SetContentIntent(GetOnTapPendingIntent(ctx))
                .SetSmallIcon(Resource.Drawable.icon)
                .SetContentTitle(title)
                .SetSubText("...")
                .SetOngoing(true)
                .SetPriority((int)NotificationPriority.Max)
                .SetProgress(100, 100, true);
                
            return builder.Build();
        }

        private static PendingIntent GetOnTapPendingIntent(Context ctx)
        {
            // Create the intent the notification will use when clicked on.
            var intent = new Intent(ctx, typeof(MainActivity));
            intent.SetFlags(ActivityFlags.ResetTaskIfNeeded);
            return PendingIntent.GetActivity(ctx.ApplicationContext, NotificationId, intent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);
        }
    }
}
