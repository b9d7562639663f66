using VelraNia.Mobile.Domain;
using System;

namespace VelraNia.Mobile.TimeTracking.States
{
    /// <summary>
    /// A state for an employee that is clocked in and working.
    /// </summary>
    public class ClockedInState : ClockEventEmployeeState
    {
        public override DateTime Start => ClockEvent.Start;

        public override string Title => "Clocked In";

        /// <summary>
        /// Gets whether the clock event continues a previous one (a switch of job or task).
        /// </summary>
        public bool Switched => ClockEvent.LocalPreviousClockEventId.HasValue || ClockEvent.PreviousClockEventId.HasValue;

        internal ClockedInState(ClockEvent ce, EmployeeAppModel emp)
            : base(ce, emp)
        { }

        /// <summary>
        /// Breaks are added onto the start so elapsed time leaves them out. For example, an 08:00
        /// start with 30 minutes of breaks gives 08:30.
        /// </summary>
        protected override DateTime GetAdjustedStartTime()
        {
            return Start + ClockEvent.BreaksDuration;
        }
    }
}
