/*
 * Clock actions numbered 0 to 5. Start and Stop are aliases for ClockIn and ClockOut.
 */
namespace VelraNia.Mobile.Domain
{
    public enum ClockAction
    {
        None = 0,
        ClockIn = 1,
        ClockOut = 2,
        Switch = 3,
        StartBreak = 4,
        EndBreak = 5,
        Start = ClockIn,
        Stop = ClockOut
    }
}
