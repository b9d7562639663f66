/*
 * Forces a clock-out for any clock event left running for 23.5 hours. Each throttled time clock
 * context change scans the current clock-event states and starts a one-shot 23.5-hour timer for
 * every local clock event id not yet in the listener map. Timers whose id is no longer running are
 * disposed and removed. When a timer fires, the employee is clocked out through the time clock and
 * a ForceClockedOutMessage with the timeout reason is posted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Autofac;
using VelraNia.Mobile.Domain.ApplicationMessages;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using Serilog;

namespace VelraNia.Mobile.Core.Handlers
{
	public class ClockTimeoutHandler : ApplicationHandler
	{
		private readonly ITimeClock _timeClock;
		private readonly ApplicationMessageDispatcher _messageDispatcher;
		private readonly IReportingService _reportingService;
		private readonly ILogger _logger;
		/// <summary>
		/// Timer subscriptions keyed by clock event LocalId. An entry lives from the first context
		/// change that shows the event running until a later one that no longer does.
		/// </summary>
		private readonly Dictionary<int, IDisposable> _listeners = new Dictionary<int, IDisposable>();

		public ClockTimeoutHandler(ITimeClock timeClock, ApplicationMessageDispatcher messageDispatcher, IReportingService reportingServcie, ILogger logger)
		{
			_messageDispatcher = messageDispatcher;
			_reportingService = reportingServcie;
			_logger = logger;
			_timeClock = timeClock;
		}

		/// <inheritdoc />
		public override void OnInitialize(IComponentContext context)
		{
			// Throttle passes a context event only after 30 quiet seconds, so a burst of changes
			// is handled once, using the last event.
			_timeClock.ContextEvent.Throttle(TimeSpan.FromSeconds(30)).Subscribe(OnContextChange);
		}


		private void OnContextChange(ContextEventPackage contextEvent)
		{
			try
			{
				// Create new listeners for any started clock events
				IEnumerable<ClockEventEmployeeState> clockedInEmployeeStates = contextEvent.Context.CurrentState.OfType<ClockEventEmployeeState>();
				foreach (ClockEventEmployeeState ce in clockedInEmployeeStates)
				{
					if (!_listeners.ContainsKey(ce.ClockEvent.LocalId))
					{
						IDisposable listner = Observable.Timer(TimeSpan.FromHours(23.5)).Subscribe(async t =>
						{
							await ClockOut(ce);
						});
						_listeners.Add(ce.ClockEvent.LocalId, listner);
					}
				}

				// Dispose of any unclocked events
				var runningIds = clockedInEmployeeStates.Select(a => a.ClockEvent.LocalId).ToHashSet();
				// ToList copies the stale entries first, so the dictionary can be changed inside
				// the loop.
				foreach (KeyValuePair<int, IDisposable> kvp in _listeners.Where(a => !runningIds.Contains(a.Key)).ToList())
				{
					kvp.Value.Dispose();
					_listeners.Remove(kvp.Key);
				}
			}
			catch (Exception e)
			{
				_reportingService.HandledException(e);
				_logger.Error(e, "Error in Clock Timeout Update");
			}
		}

		private async Task ClockOut(ClockEventEmployeeState cees)
		{
			try
			{
				_logger.Information("Attempting to force clock out user after 23 1/2 hour segment.");
				await _timeClock.ClockOut(cees);
				var msg = new ForceClockedOutMessage(this, ForceClockedOutMessage.ReasonTimeout, cees.Employee.EmployeeId, cees.ClockEvent.ClockEventId);
				_messageDispatcher.Post(msg);
			}
			catch (Exception e)
			{
				_reportingService.HandledException(e);
				_logger.Error(e, "Error in Clock Timeout");
			}
		}
	}
}
