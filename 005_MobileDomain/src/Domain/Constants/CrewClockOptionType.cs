namespace VelraNia.Mobile.Domain
{
    public enum CrewClockOptionType
    {
        None = 0,
        ClockCrewIn = 1,
        SwitchCrew = 2,
        StartCrewBreak = 3,
        EndCrewBreak = 4,
        ClockCrewOut = 5
    }
}
