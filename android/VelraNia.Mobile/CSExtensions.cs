using VelraNia.Mobile.TimeTracking.States;

namespace VelraNia.Mobile
{
    public static class CSExtensions
    {
        /// <summary>
        /// Get a value based on the employee's clocked state (usually for UI updates where the value would be different based on clocked status, such as a button title).
        /// </summary>
        public static T OnState<T>(this EmployeeState state, T onClockedIn = default(T), T onClockedOut = default(T), T onBreak = default(T))
        {
            // Any other state, including null, yields onClockedOut; omitted values fall back to
            // default(T).
            return state is ClockedInState ? onClockedIn
                 : state is OnBreakState ? onBreak
                 : onClockedOut;
        }
    }
}
