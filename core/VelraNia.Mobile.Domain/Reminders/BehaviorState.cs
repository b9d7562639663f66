namespace VelraNia.Mobile.Domain.Reminders
{
    /// <summary>
    /// These numbers do not match the FilterFlags bits: ClockedOut is 1 here but 4 there, so map
    /// between them rather than cast.
    /// </summary>
    public enum BehaviorState
    {
        ClockedIn = 0,
        ClockedOut = 1,
        OnBreak = 2,
        NotTracking = 3
    }
}
