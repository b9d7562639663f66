/*
 * Names an employee's time-clock state by matching its runtime type: clocked in, clocked out or on
 * break. Any other EmployeeState subtype, or a null state, reaches the default case and yields an
 * empty string.
 */
using VelraNia.Mobile.TimeTracking.States;

namespace VelraNia.Mobile.UI.Extensions
{
    public static class TimeClockExtension
    {
        public static string GetEmployeeStateString(this EmployeeState state)
        {
            switch (state)
            {
                case ClockedInState _:
                    return LocalizedStrings.ClockedIn;

                case ClockedOutState _:
                    return LocalizedStrings.ClockedOut;

                case OnBreakState _:
                    return LocalizedStrings.OnBreak;

                default:
                    return string.Empty;
            }
        }
    }
}
