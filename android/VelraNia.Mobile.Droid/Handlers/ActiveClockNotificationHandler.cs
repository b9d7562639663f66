/*
 * Shows or hides the active-clock notification service for the signed-in employee. The constructor
 * combines the current user with the notification setting. Each change of either tears down the
 * previous time-clock subscription, then either stops the service or subscribes to that employee's
 * state in the time clock. An employee in a ClockEventEmployeeState starts the service, and any
 * other state stops it.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Services.ActiveClockNotification;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.AppSettings;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using Serilog;

namespace VelraNia.Mobile.Droid.Handlers
{
    public partial class ActiveClockNotificationHandler
    {
		/// <summary>
		/// Subscription to the current employee's time-clock state. It is replaced on every user or
		/// setting change, so only one employee is tracked at a time.
		/// </summary>
		IDisposable _stateSub;

		public ActiveClockNotificationHandler(ITimeClock timeClock, IEmployeeService employeeService,
			IReportingService reporting, ILogger logger, ISettingsService settingsService, 
            ApplicationMessageDispatcher messenger)
		{
			_timeClock = timeClock;
			_reporting = reporting;
			_logger = logger;

            // StartWith seeds the stored setting so CombineLatest can emit before any
            // SettingChangedMessage arrives, and later messages for that key supply the new value.
            var enableActiveClockNotification = messenger.OfType<SettingChangedMessage>().Where(a => a.SettingKey == nameof(ISettingsService.IsActiveClockNotificationEnabled)).Select(a => (bool)a.NewValue).StartWith(settingsService.IsActiveClockNotificationEnabled);
            // Null users map to -1, so repeated nulls or a repeat of the same employee do not
            // restart tracking.
            var currentUser = employeeService.CurrentUser
                .DistinctUntilChanged(a => a?.EmployeeId ?? -1);

			// CombineLatest emits once both streams have a value, then again on each change of
			// either one.
			currentUser.CombineLatest(enableActiveClockNotification, (emp, isEnabled) => (emp, isEnabled))
				.Subscribe(OnUserChanged);
		}

		void OnUserChanged((Employee emp, bool isEnabled) change)
		{
			_stateSub?.Dispose();
			_stateSub = null;

			if (change.emp == null || !change.isEnabled)
			{
				StopNotification();
				return;
			}

			var employeeId = change.emp.EmployeeId;
			// Each time-clock context event is reduced to this employee's state by indexing the
			// context with the ID captured here.
			_stateSub = _timeClock.ContextEvent
				.Select(evt => evt.Context[employeeId])
				.Subscribe(OnUserStateChanged);
		}
		
		private void OnUserStateChanged(EmployeeState employeeState)
		{
			_logger.Information("User state changed - updating notification visibility: " + employeeState.Title);

			if (employeeState is ClockEventEmployeeState)
			{
                StartNotification();
				return;
			}
			
			StopNotification();
		}
		
		void StartNotification()
		{
			try
			{
				Intent intent = new Intent(Application.Context, typeof(ActiveClockNotificationService));
				if (Build.VERSION.SdkInt >= BuildVersionCodes.O) // O is codename for Oreo (API 26)
				{
                    // From API 26 the foreground variant is used, because plain StartService is
                    // refused for an app in the background.
                    Application.Context.StartForegroundService(intent);
				}
				else
				{
                    Application.Context.StartService(intent);
				}
			}
			catch (Exception e)
			{
                // HACK: Ignoring errors caused by attempting to launch a notification while the app is backgrounded
                if (Build.VERSION.SdkInt >= BuildVersionCodes.S && e is Java.Lang.IllegalStateException) {
                    return;
                }
                
				// Other failures are reported and logged but not rethrown, so a failed start does
				// not break the state subscription.
				_reporting.HandledException(e);
				_logger.Error(e, "ActiveClockNotificationHandler.StartNotification");
			}
		}

		void StopNotification()
		{
			try
			{
				Intent intent = new Intent(Application.Context, typeof(ActiveClockNotificationService));
				// Stopping a service that is not running has no effect, so this can run on every
				// state that is not clocked in.
				Application.Context.StopService(intent);
			}
			catch (Exception e)
			{
				_reporting.HandledException(e);
				_logger.Error(e, "ActiveClockNotification.StopNotification");
			}
		}

		readonly ITimeClock _timeClock;
        readonly IReportingService _reporting;
        readonly ILogger _logger;
    }
}
