namespace VelraNia.Mobile.Domain
{
    public enum ClockAction
    {
        None = 0,
        In = 1,
        Out = 2,
        Switch = 3,
        Break = 4,
        FinishBreak = 5
    }
}
