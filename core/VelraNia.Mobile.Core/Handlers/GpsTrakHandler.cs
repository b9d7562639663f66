/*
 * Keeps the GPS tracking service switched on only while the signed-in employee is clocked in from
 * this device and has background location permission. Throttled user changes and time clock
 * context changes toggle the service's ShouldBeTracking flag. Every posted position is checked
 * again with ShouldBeTracking: if tracking is still warranted, the position is bound to the
 * clocked-in state; otherwise tracking is turned off. Each of the three subscription callbacks
 * catches, reports and logs its own exceptions.
 */
using System;
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.GpsTrak;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using Autofac;
using Serilog;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Domain;
using System.Reactive.Linq;
using System.Collections.Generic;

namespace VelraNia.Mobile.Core.Handlers
{
	public class GpsTrakHandler : ApplicationHandler
	{
		/// <summary>
		/// 1410 minutes is 23.5 hours. Once that much time has passed since the clock event's
		/// start, ShouldBeTracking stops allowing tracking.
		/// </summary>
		private static readonly TimeSpan MaxTrackingTime = TimeSpan.FromMinutes(1410); // Adding 30 mins as a buffer that both middle end and geofencing can do their job before gpstrak ends.

		private readonly ITimeClock _timeClock;
		private readonly IGpsTrakService _gpsTrackService;
		private readonly IEmployeeService _employeeService;
		private readonly ILogger _logger;
		private readonly IReportingService _reportingService;

		public GpsTrakHandler(ITimeClock timeClock, IGpsTrakService gpsTrak, IEmployeeService employeeService, ILogger logger,
			IReportingService reportingService)
		{
			_timeClock = timeClock;
			_gpsTrackService = gpsTrak;
			_employeeService = employeeService;
			_logger = logger;
			_reportingService = reportingService;
		}

		/// <inheritdoc />
		public override void OnInitialize(IComponentContext context)
		{
			// Throttle lets a value through only after one quiet second, so rapid changes collapse
			// into the last one.
			_employeeService.CurrentUser.Throttle(TimeSpan.FromSeconds(1)).Subscribe(OnUserUpdated);
			_timeClock.ContextEvent.Throttle(TimeSpan.FromSeconds(1)).Subscribe(OnClockEventContextChanged);
			_gpsTrackService.PostedPositions.Subscribe(OnPositionPosted);
		}

		private void OnUserUpdated(Domain.Employee user)
		{
			try
			{
				if(user == null)
				{
					ToggleService(false);
					return;
				}
				var state = _timeClock[user];
				UpdateFromUserState(state);
			}
			catch (Exception e)
			{
				_reportingService.HandledException(e, nameof(GpsTrakHandler)+"."+nameof(OnUserUpdated));
				_logger.Error(e, nameof(GpsTrakHandler) + "." + nameof(OnUserUpdated));
			}
		}

		private void OnClockEventContextChanged(ContextEventPackage contextEvent)
		{
			try
			{
				var track = ShouldBeTracking();
				ToggleService(track.shouldTrack);
			}
			catch (Exception e)
			{
				_reportingService.HandledException(e, nameof(GpsTrakHandler) + "." + nameof(OnClockEventContextChanged));
				_logger.Error(e, nameof(GpsTrakHandler) + "." + nameof(OnClockEventContextChanged));
			}
		}

		/// <summary>
		/// Applies the same permission, device and event type rules as ShouldBeTracking, but
		/// without the 1410-minute cutoff. If tracking is left on past the cutoff, the next posted
		/// position is rejected by ShouldBeTracking, and DenyLocation turns the service off.
		/// </summary>
		private void UpdateFromUserState(EmployeeState state)
		{
			if(_employeeService.Permissions == null)
			{
				ToggleService(false);
				return;
			}
			if (!_employeeService.Permissions.LocationInBackground)
			{
				ToggleService(false);
				return;
			}
			if(state is ClockedInState clockEventState)
			{
				if (!clockEventState.ClockEvent.IsFromThisDevice)
				{
					ToggleService(false);
					return;
				}
				// Clock events of these types never enable tracking, even while the user is
				// clocked in.
				if (clockEventState.ClockEvent.EventType == ClockEventType.MANUAL_OUT_TIME
					|| clockEventState.ClockEvent.EventType == ClockEventType.NO_CLOCK_IN000
					|| clockEventState.ClockEvent.EventType == ClockEventType.NO_CLOCK_IN999
					|| clockEventState.ClockEvent.EventType == ClockEventType.NO_CLOCK_OUT)
				{
					ToggleService(false);

					return;
				}
				ToggleService(true);
				return;
			}
			ToggleService(false);
		}

		/// <summary>
		/// This is async void because it is an observable callback. The awaited PostLocation sits
		/// inside the try, so its failures reach the catch.
		/// </summary>
		private async void OnPositionPosted(GpsTrakLocation position)
		{
			try
			{
				var track = this.ShouldBeTracking();
				if (!track.shouldTrack)
				{
					DenyLocation();
					return;
				}

				await PostLocation(track.state, position);
			}
			catch (Exception e)
			{
				_reportingService.HandledException(e, nameof(GpsTrakHandler) + "." + nameof(OnPositionPosted));
				_logger.Error(e, nameof(GpsTrakHandler) + "." + nameof(OnPositionPosted));
			}
		}

		private async System.Threading.Tasks.Task PostLocation(ClockedInState state, GpsTrakLocation position)
		{
			if (position.HasValidCoordinates)
			{
				await _timeClock.BindLocation(state, position);

				_logger.Information("GPSTrak Posted Position:{@Position}", position);
				this.ReportGPSTrakEvent(position.Status.ToString());
			}
			else
			{
				// Invalid coordinates are only reported, and tracking stays in its current state.
				_reportingService.InvalidLocation(position, "GPSTrak");
			}
		}

		private void DenyLocation()
		{
			_logger.Warning("GPSTrak posted, but should not be tracking... deactivating GPSTrak.");
			this.ReportGPSTrakEvent("Deactivating - No cause for tracking.");
			ToggleService(false);
		}

		/// <summary>
		/// The checks run in order, and the first one that fails returns (false, null). Only a
		/// ClockedInState that passes all of them returns true, together with that state, which
		/// PostLocation needs for binding.
		/// </summary>
		private (bool shouldTrack, ClockedInState state) ShouldBeTracking()
		{
			if (_employeeService.User == null)
			{
				return (false, null);
			}
			if (_employeeService.Permissions == null)
			{
				return (false, null);
			}
			if (!_employeeService.Permissions.LocationInBackground)
			{
				return (false, null);
			}
			var state = _timeClock[_employeeService.User.EmployeeId];
			if(state == null)
			{
				return (false, null);
			}

			if (state is ClockedOutState || state is OnBreakState)
			{
				return (false, null);		
			}
			
			var clockEventState = (state as ClockEventEmployeeState);
			if (!clockEventState.ClockEvent.IsFromThisDevice)
			{
				return (false, null);
			}
			if (clockEventState.ClockEvent.EventType == ClockEventType.MANUAL_OUT_TIME
				|| clockEventState.ClockEvent.EventType == ClockEventType.NO_CLOCK_IN000
				|| clockEventState.ClockEvent.EventType == ClockEventType.NO_CLOCK_IN999
				|| clockEventState.ClockEvent.EventType == ClockEventType.NO_CLOCK_OUT)
			{
				return (false, null);
			}

			// Example: a clock event started 20 hours ago leaves 1410 - 1200 = 210 minutes, so
			// tracking continues. At 24 hours the result is -30 minutes, and tracking stops.
			if ((MaxTrackingTime - DateTime.UtcNow.Subtract(clockEventState.Start)).TotalSeconds <= 0)
			{
				return (false, null);
			}

			if(state is ClockedInState clockedInState)
			{
				return (true, clockedInState);
			}
			return (false, null);
		}

		private void ToggleService(bool isEnabled)
		{
			// Returns early when the flag already matches, so the log line and the property write
			// happen only on an actual change.
			if (_gpsTrackService.ShouldBeTracking == isEnabled)
			{
				return;
			}

			_logger.Information("GPSTrak - TimeClock context changed response - IsTracking:{isEnabled}", isEnabled);
			_gpsTrackService.ShouldBeTracking = isEnabled;
		}

		private void ReportGPSTrakEvent(string result)
		{
			var props = new Dictionary<string, string>
			{
				["Result"] = result
			};

			_reportingService.Event("GPSTrak", props);
		}
	}

}
