namespace VelraNia.Mobile.Domain.Reminders
{
    /// <summary>
    /// Same numbers as the first three members of BehaviorState.
    /// </summary>
    public static class ReminderBehaviorState
    {
        public const int ClockIn = 0;

        public const int ClockOut = 1;

        public const int TakingBreak = 2;
    }
}
