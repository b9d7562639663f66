namespace VelraNia.Mobile.Domain.ApplicationMessages
{
    /// <summary>
    /// Reason codes sent with a forced clock out. Each one aliases a ForceClockedOutMessage
    /// constant, so the two sets of values always match.
    /// </summary>
    public static class ForceClockOutReason
    {
        public const byte AdminClockedYouOut = ForceClockedOutMessage.ReasonAdminClockedOut;

        public const byte MaxClockInDurationReached = ForceClockedOutMessage.ReasonTimeout;

        public const byte LocationTrackingDisabledForDevice = ForceClockedOutMessage.ReasonLocationServicesDisabled;

        public const byte CrewManagerClockedYouOut = ForceClockedOutMessage.ReasonCrewClock;
    }
}
