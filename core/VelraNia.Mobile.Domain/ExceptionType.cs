namespace VelraNia.Mobile.Domain
{
    /// <summary>
    /// Byte-backed with explicit values. Renumbering a member changes what an existing byte value
    /// means.
    /// </summary>
    public enum ExceptionType : byte
    {
        EarlyClockIn = 0,
        LateClockIn = 1,
        EarlyClockOut = 2,
        LateClockOut = 3,
        MissingClockIn = 4,
        MissingClockOut = 5,
        UnscheduledShift = 6,
        OutOfBoundsGeofence = 7,
        LocationTampering = 8,
        InvalidFaceAccuracy = 9,
        UnapprovedTime = 10,
        OverlappingTime = 11,
        NotResponded = 12,
        UnexpectedResponse = 13
    }
}
