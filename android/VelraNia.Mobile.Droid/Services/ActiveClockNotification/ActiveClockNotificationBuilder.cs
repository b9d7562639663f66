using Android.App;
using Android.Content;
using Android.Graphics;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using System;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.UI;
using Java.Lang;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.Extensions;

namespace VelraNia.Mobile.Droid.Services.ActiveClockNotification
{
    /// <summary>
    /// Builds the ongoing notification for an employee who is clocked in or on break.
    /// </summary>
    public class ActiveClockNotificationBuilder
    {
        /// <summary>
        /// These strings must match the IntentFilter on ActionBroadcastReceiver.
        /// </summary>
        public const string ClockOutAction = "com.phonegap.velrania.ClockOutAction";
        public const string StartBreakAction = "com.phonegap.velrania.StartBreakAction";
        public const string EndBreakAction = "com.phonegap.velrania.EndBreakAction";
        /// <summary>
        /// Shared by the foreground service and the receiver, so each notification replaces the
        /// other.
        /// </summary>
        public const int NotificationId = 100;

        private string _jobAndTask { get; }
        private EmployeeState _employeeState { get; }
        private DateTime _timerStart { get; }

        public ActiveClockNotificationBuilder(
            ClockEventEmployeeState clockEventEmployeeState)
        {
            _jobAndTask = clockEventEmployeeState.ClockEvent.JobNameAndNumber + " / " + clockEventEmployeeState.ClockEvent.TaskNameRealTime;
            _employeeState = clockEventEmployeeState;
            _timerStart = clockEventEmployeeState.Start;
        }


        public Notification Build(Context ctx, bool isSurveyRequiredOnClockOut)
        {
            // Create the intent the notification will use when clicked on.
            var intent = new Intent(ctx, typeof(MainActivity));
            intent.AddCategory("android.intent.category.LAUNCHER");
            intent.SetAction("android.intent.action.MAIN");
            var pIntent = PendingIntent.GetActivity(ctx.ApplicationContext, NotificationId, intent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);

            // OnState picks a value by state. An idle state gives null.
            var header = _employeeState.OnState(
                LocalizedStrings.ClockedIn,
                onIdle: null,
                onBreak: LocalizedStrings.OnBreak);

            var summary = new NotificationCompat.BigTextStyle()
                .SetBigContentTitle(header)
                .SetSummaryText(_jobAndTask);

            var largeIcon = _employeeState.OnState(
                BitmapFactory.DecodeResource(ctx.Resources, Resource.Drawable.ClockedIn),
                onIdle: null,
                onBreak: BitmapFactory.DecodeResource(ctx.Resources, Resource.Drawable.OnBreak));

            var breakActionTitle = _employeeState.OnState(
                LocalizedStrings.TakeBreak,
                onIdle: null,
                onBreak: LocalizedStrings.EndBreak);

            // The same button starts a break when clocked in and ends it when on break.
            var breakActionPendingIntent = _employeeState.OnState(
                onIdle: null,
                onClockEvent: CreatePendingIntent(ctx, StartBreakAction),
                onBreak: CreatePendingIntent(ctx, EndBreakAction));

            var breakAction = new NotificationCompat.Action(
                Resource.Drawable.StartBreakIcon,
                breakActionTitle,
                breakActionPendingIntent);

            // Android expects epoch milliseconds for "when". For example, 00:00:01 UTC on 1 Jan
            // 1970 gives 1000. Subtraction ignores DateTimeKind, so Start must hold UTC.
            var startMilliseconds = _timerStart.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))
                .TotalMilliseconds;


            var notification = new NotificationCompat.Builder(ctx, Channels.ActiveClockChannel)
                .SetContentIntent(pIntent)
                .SetStyle(summary)
                .SetSmallIcon(Resource.Drawable.icon)
                .SetLargeIcon(largeIcon)
                .SetContentTitle(header)
                .SetContentText(_jobAndTask)
                .AddAction(breakAction)
                .SetUsesChronometer(true)
                .SetWhen((long)startMilliseconds)
                .SetOngoing(true)
                .SetPriority((int)NotificationPriority.Max);

            // Clock-out is offered only when clocked in and no survey is required.
            if (_employeeState.IsClockedIn() && !isSurveyRequiredOnClockOut)
            {

                var clockOutPendingIntent = CreatePendingIntent(ctx, ClockOutAction);
                var clockOutAction = new NotificationCompat.Action(Resource.Drawable.ClockOut, LocalizedStrings.ClockOut, clockOutPendingIntent);
                notification.AddAction(clockOutAction);
            }

            return notification.Build();
        }

        private PendingIntent CreatePendingIntent(Context ctx, string action)
        {
            // The explicit component sends the broadcast only to ActionBroadcastReceiver.
            var intent = new Intent(action);
            var componentName = new ComponentName(ctx, Class.FromType(typeof(ActionBroadcastReceiver)));
            intent.SetComponent(componentName);

            // Every action uses request code 0, but the actions differ, so each gets its own
            // PendingIntent.
            return PendingIntent.GetBroadcast(ctx, 0, intent, PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent);
        }
    }
}
