/*
 * Crew clock options numbered 0 to 6, with None as the default zero.
 */
namespace VelraNia.Mobile.Domain
{
    public enum CrewClockOptionType
    {
        None = 0,
        ClockIn = 1,
        SwitchCrew = 2,
        StartBreak = 3,
        EndBreak = 4,
        ClockOut = 5,
        SelectEmployees = 6
    }
}
