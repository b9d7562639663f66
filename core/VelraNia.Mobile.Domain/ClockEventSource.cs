namespace VelraNia.Mobile.Domain
{
    /// <summary>
    /// Where a clock in was made, as the clock event type it is posted with: from the schedule it is a mobile clock in.
    /// </summary>
    public enum ClockEventSource : byte
    {
        /// <summary>
        /// CSClockEventType.Mobile must fit in a byte, or this enum will not compile.
        /// </summary>
        Scheduler = CSClockEventType.Mobile
    }
}
