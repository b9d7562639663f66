/*
 * Byte codes for clock event types, numbered 0 to 6. Because they are const, their values are
 * copied into calling assemblies at compile time.
 */
namespace VelraNia.Mobile.Domain
{
    public static class CSClockEventType
    {
        public const byte Web = 0;

        public const byte Manual = 1;

        public const byte Stub = 2;

        public const byte Mobile = 3;

        public const byte Crew = 4;

        public const byte Kiosk = 5;

        public const byte Unapproved = 6;
    }
}
