using System;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Runtime;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI.Attestation;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.Droid.Common;
using Serilog;
using ILogger = Serilog.ILogger;

namespace VelraNia.Mobile.Droid.Services.ActiveClockNotification
{
    /// <summary>
    /// Keeps the clock notification in the foreground while the employee has a clock event.
    /// </summary>
    [Service]
    public class ActiveClockNotificationService : Service
    {
        [Inject]
        private ITimeClock _timeClock { get; set; }

        [Inject]
        private IEmployeeService _employeeService { get; set; }

        [Inject]
        private IReportingService _reportingService { get; set; }

        [Inject]
        private ILogger _logger { get; set; }

        [Inject]
        private IQuestionPresenter _questionPresenter { get; set; }

        public override void OnCreate()
        {
            base.OnCreate();
            // Android constructs services itself, so properties are injected here.
            ServiceInjector.InjectProperties(this);
        }

        [return: GeneratedEnum]
        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            try
            {
                var employeeState = _timeClock[_employeeService.User];
                // Any other state, including idle, stops the service.
                if (employeeState is ClockEventEmployeeState clockEventEmployeeState)
                {
                    var notificationBuilder = new ActiveClockNotificationBuilder(clockEventEmployeeState);
                    // Uses the builder's id, so later notifications with that id replace this one.
                    StartForeground(ActiveClockNotificationBuilder.NotificationId, 
                        notificationBuilder.Build(this, _questionPresenter.IsSurveyRequiredOnClockOut(clockEventEmployeeState.ClockEvent)));
                    _logger.Debug("ActiveClockNotificationService started in foreground.");
                    
                }
                else
                {
                    StopSelf();
                }
            }
            catch (Exception e)
            {
                // Stops first, so a failure does not leave the service running without a
                // notification.
                StopSelf();
                _reportingService.HandledException(e, "ActiveClockNotificationService.OnStartCommand");
                _logger.Error(e, "ActiveClockNotificationService.OnStartCommand");
            }

            // Sticky means the system restarts the service after a kill. The state is checked
            // again then, and the intent is not used.
            return StartCommandResult.Sticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            // Not bindable.
            return null;
        }
    }
}
