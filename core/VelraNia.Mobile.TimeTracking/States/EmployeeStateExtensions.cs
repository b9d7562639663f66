/*
 * Extension helpers that branch on the three concrete EmployeeState subclasses, ClockedInState,
 * ClockedOutState and OnBreakState, using type pattern matching. They either return a delegate's
 * result, pick among supplied values, run an action, or answer yes/no questions about the state.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.TimeTracking.States;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.TimeTracking.States
{
    public static class EmployeeStateExtensions
    {
        public static T FromState<T>(this EmployeeState state,
                                      Func<ClockedInState, T> clockedIn,
                                      Func<ClockedOutState, T> clockedOut,
                                      Func<OnBreakState, T> onBreak)
        {
            // A null state yields default(T) without calling any delegate, whereas the
            // value-picking OnState throws on null.
            if (state == null)
                return default;

            switch (state)
            {
                case ClockedInState x: return clockedIn(x);
                case ClockedOutState x: return clockedOut(x);
                case OnBreakState x: return onBreak(x);
                // Any subclass other than the three reaches this arm and throws, so a new state
                // type needs a case here and in both OnState overloads.
                default: throw new ArgumentException($"Don't know state {state}.");
            }
        }

        public static bool IsClockedIn(this EmployeeState state) => state is ClockedInState;

        /// <summary>
        /// True only for a clocked-in state whose Switched flag is set; on-break and clocked-out
        /// states give false.
        /// </summary>
        public static bool IsFromSwitch(this EmployeeState state) => state is ClockedInState x && x.Switched;

        public static bool IsClockedOut(this EmployeeState state) => state is ClockedOutState;

        public static bool IsOnBreak(this EmployeeState state) => state is OnBreakState;

        /// <summary>
        /// Being on break counts as running time, since an OnBreakState always wraps a clock event
        /// with no end.
        /// </summary>
        public static bool HasRunningTime(this EmployeeState state) => state is ClockedInState || state is OnBreakState;

        public static bool HasRunningTime(this IEnumerable<EmployeeState> subContext)
        {
            // A null or empty collection returns false before Any is evaluated.
            if (subContext.IsNullOrEmpty())
                return false;

            return subContext.Any(x => x.HasRunningTime());
        }

        /// <summary>
        /// Picks among precomputed values rather than calling delegates; any value not passed falls
        /// back to default(T).
        /// </summary>
        public static T OnState<T>(this EmployeeState state, T onClockEvent = default, T onIdle = default, T onBreak = default)
        {
            if (state is null)
                throw new ArgumentNullException(nameof(state));

            switch (state)
            {
                case ClockedInState x: return onClockEvent;
                case ClockedOutState x: return onIdle;
                case OnBreakState x: return onBreak;
                default: throw new ArgumentException($"Don't know state {state}.");
            }
        }

        public static void OnState(this EmployeeState state,
                                   Action<ClockedInState> clockedIn,
                                   Action<ClockedOutState> clockedOut,
                                   Action<OnBreakState> onBreak)
        {
            // A null state is ignored silently, matching FromState's null handling.
            if (state == null)
                return;

            switch (state)
            {
                case ClockedInState x: clockedIn(x); return;
                case ClockedOutState x: clockedOut(x); return;
                case OnBreakState x: onBreak(x); return;
                default: throw new ArgumentException($"Don't know state {state}.");
            }
        }
    }
}
