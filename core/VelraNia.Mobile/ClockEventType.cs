namespace VelraNia.Mobile
{
    /// <summary>
    /// The kinds of clock event that the location and GPS track handlers and the permission check test a clock
    /// event's <c>EventType</c> against. A clock in made in the app's time clock is posted as a mobile clock event;
    /// the other kinds follow the event sources of <see cref="VelraNia.Mobile.Domain.CSClockEventType"/>.
    /// </summary>
    public static class ClockEventType
    {
        /// <summary>
        /// Follows CSClockEventType.Mobile. Because it is a const, its value is compiled into
        /// callers, which must be rebuilt if that value changes.
        /// </summary>
        public const byte CLOCK_IN = VelraNia.Mobile.Domain.CSClockEventType.Mobile;

        public const byte START_BREAK = 7;

        public const byte MANUAL_OUT_TIME = 8;

        public const byte NO_CLOCK_IN000 = 9;

        public const byte NO_CLOCK_IN999 = 10;

        public const byte NO_CLOCK_OUT = 11;

        public const byte ForceClockOut = 12;

        public const byte AutomaticClockOut = 13;
    }
}
