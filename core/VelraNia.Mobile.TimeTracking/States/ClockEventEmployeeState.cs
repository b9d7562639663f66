/*
 * Base for states backed by an open clock event. The constructor rejects a null or already ended
 * ClockEvent, and running time is measured from a start that each subclass supplies through
 * GetAdjustedStartTime.
 */
using VelraNia.Mobile.Domain;
using System;

namespace VelraNia.Mobile.TimeTracking.States
{
    public abstract class ClockEventEmployeeState : EmployeeState
    {
        public abstract DateTime Start { get; }

        protected abstract DateTime GetAdjustedStartTime();

        /// <summary>
        /// Gets the <see cref="ClockEvent" /> associated with this state.
        /// </summary>
        /// <value>A <see cref="ClockEvent" />.</value>
        public ClockEvent ClockEvent { get; }

        protected ClockEventEmployeeState(ClockEvent ce, EmployeeAppModel emp)
            : base(emp)
        {
            if (ce == null)
                throw new ArgumentNullException(nameof(ce), $"Cannot create a {nameof(ClockEventEmployeeState)} with a null ClockEvent.");
            if (ce.End.HasValue)
                throw new ArgumentException($"Cannot create a {nameof(ClockEventEmployeeState)} with a closed ClockEvent.", nameof(ce));

            ClockEvent = ce;
        }

        public TimeSpan GetRunningDuration()
        {
            var adjustedStart = GetAdjustedStartTime();
            // Elapsed time is current UTC minus the adjusted start, so that start must be in UTC.
            // For example, a start of 08:00 UTC read at 10:30 UTC gives 2h30m.
            return TimeSpan.FromTicks(DateTime.UtcNow.Ticks - adjustedStart.Ticks);
        }
    }
}
