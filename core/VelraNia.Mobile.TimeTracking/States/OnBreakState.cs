/*
 * State for an employee on an open break within an open clock event. It fixes the first unended
 * break at construction, and both Start and the running duration count from that break's start
 * rather than from clock-in.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.TimeTracking.States;
using System;
using System.Linq;

namespace VelraNia.Mobile.TimeTracking.States
{
    public class OnBreakState : ClockEventEmployeeState
    {
        private readonly ClockEventBreak _openBreak;

        public override DateTime Start => _openBreak.Start;

        public override string Title => "On Break";

        internal OnBreakState(ClockEvent ce, EmployeeAppModel emp)
            : base(ce, emp)
        {
            var openBreak = ClockEvent.Breaks.FirstOrDefault(b => b.End is null);
            if (openBreak is null)
                throw new ArgumentException($"Cannot create an {nameof(OnBreakState)} without any running breaks.");
            _openBreak = openBreak;
        }

        protected override DateTime GetAdjustedStartTime()
        {
            return Start;
        }
    }
}
