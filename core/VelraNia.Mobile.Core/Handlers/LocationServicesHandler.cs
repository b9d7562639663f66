/*
 * Forces a clock-out when location services become unavailable for an employee who must have them.
 * Changes to the location service's enabled flag are throttled, so one passes only after 30 quiet
 * seconds. If a user is signed in and location is not both enabled and permitted, the user's clock
 * event state is checked. A qualifying clock event is closed through the time clock and announced
 * with a ForceClockedOutMessage carrying the location-disabled reason.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Autofac;
using VelraNia.Mobile.Domain.ApplicationMessages;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using Serilog;
using VelraNia.Mobile.Interfaces;

namespace VelraNia.Mobile.Core.Handlers
{
	/// <summary>
	/// The LocationServicesHandler class
	/// </summary>
	/// <seealso cref="ApplicationHandler"/>
	public class LocationServicesHandler : ApplicationHandler
	{
		private readonly ApplicationMessageDispatcher _messageDispatcher;
		private readonly ILocationService _locationService;
		private readonly IEmployeeService _employeeService;
		private readonly ITimeClock _timeClock;
		private readonly IReportingService _reportingService;
		private readonly ILogger _logger;

		/// <summary>
		/// Initializes a new instance of the <see cref="LocationServicesHandler"/> class.
		/// </summary>
		/// <param name="messageDispatcher">The message dispatcher.</param>
		/// <param name="locationService">The location service.</param>
		/// <param name="employeeService">The employee service.</param>
		/// <param name="timeClock">The time clock.</param>
		/// <param name="reporting">The reporting instance.</param>
		/// <param name="logger">The logger.</param>
		public LocationServicesHandler(ApplicationMessageDispatcher messageDispatcher,
									   ILocationService locationService,
									   IEmployeeService employeeService,
									   ITimeClock timeClock,
		                               IReportingService reporting,
									   ILogger logger)
		{
			_messageDispatcher = messageDispatcher;
			_locationService = locationService;
			_employeeService = employeeService;
			_timeClock = timeClock;
			_reportingService = reporting;
			_logger = logger;
		}

		/// <inheritdoc />
		public override void OnInitialize(IComponentContext context)
		{
			// The async lambda awaits OnStatusChanged, which catches its own errors from the
			// clock-out step.
			_locationService.Enabled.Throttle(TimeSpan.FromSeconds(30)).Subscribe(async enabled => await OnStatusChanged(enabled));
		}

		private async Task OnStatusChanged(bool enabled)
		{
			if (_employeeService.User == null)
			{
				return;
			}
			// Example: enabled true with Permitted false still falls through to the clock-out
			// check, and so does enabled false.
			if (enabled && _locationService.Permitted)
			{
				return;
			}
			try
			{
				var state = _timeClock[_employeeService.User];
				// States that are not clock-event states give null here and are left alone.
				var cees = state as ClockEventEmployeeState;

				if(cees != null && ShouldForceClockOut(cees))
				{
					await _timeClock.ClockOut(cees);
					var msg = new ForceClockedOutMessage(this, ForceClockedOutMessage.ReasonLocationServicesDisabled, _employeeService.User.EmployeeId, cees.ClockEvent.ClockEventId);
					_messageDispatcher.Post(msg);
				}
			}
			catch (Exception e)
			{
				_reportingService.HandledException(e, nameof(LocationServicesHandler) + "." + nameof(OnStatusChanged));
				_logger.Error(e, nameof(LocationServicesHandler) + "." + nameof(OnStatusChanged));
			}
		}

		/// <summary>
		/// Returns true only when the employee's permissions require location services and the
		/// event is a CLOCK_IN or START_BREAK recorded on this device. Any other event type, or a
		/// clock event from another device, leaves the user clocked in.
		/// </summary>
		private bool ShouldForceClockOut(ClockEventEmployeeState cees)
		{
			if (!_employeeService.Permissions.LocationServicesRequired)
			{
				return false;
			}
			if (cees.ClockEvent.EventType == ClockEventType.CLOCK_IN
					|| cees.ClockEvent.EventType == ClockEventType.START_BREAK)
			{
				if (cees.ClockEvent.IsFromThisDevice)
				{
					return true; // force clock out here.
				}
			}
			return false;
		}
	}
}
