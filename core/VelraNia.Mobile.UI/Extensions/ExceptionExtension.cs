/*
 * Turns a stored byte exception code into its localized description, using a table rebuilt on
 * every call. The table keys are ExceptionType values cast to byte, so callers pass the raw byte,
 * not the enum. Codes absent from the table, including any ExceptionType member not listed, return
 * an empty string.
 */
using System.Collections.Generic;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.Extensions
{
    public static class ExceptionExtension
    {
        public static string GetExceptionMessageString(this byte exceptionType)
        {
            // The collection initializer calls Add, so two entries that cast to the same byte
            // would throw ArgumentException on every call.
            var dict = new Dictionary<byte, string>
            {
                {(byte)ExceptionType.EarlyClockIn, LocalizedStrings.EarlyClockIn},
                {(byte)ExceptionType.EarlyClockOut, LocalizedStrings.EarlyClockOut},
                {(byte)ExceptionType.LateClockIn, LocalizedStrings.LateClockIn},
                {(byte)ExceptionType.LateClockOut, LocalizedStrings.LateClockOut},
                {(byte)ExceptionType.MissingClockIn, LocalizedStrings.MissingClockIn},
                {(byte)ExceptionType.MissingClockOut, LocalizedStrings.MissingClockOut},
                {(byte)ExceptionType.LocationTampering, LocalizedStrings.LocationTamperingDetected},
                {(byte)ExceptionType.OutOfBoundsGeofence, LocalizedStrings.OutOfBoundsGeofence},
                {(byte)ExceptionType.UnscheduledShift, LocalizedStrings.UnscheduledShift},
                {(byte)ExceptionType.InvalidFaceAccuracy, LocalizedStrings.UnrecognizedFace},
                {(byte)ExceptionType.UnapprovedTime, LocalizedStrings.UnapprovedTime},
                {(byte)ExceptionType.NotResponded, LocalizedStrings.MissingReponse},
                {(byte)ExceptionType.UnexpectedResponse, LocalizedStrings.UnexpectedResponse},
                {(byte)ExceptionType.OverlappingTime, LocalizedStrings.OverlappingTime},
            };

            return dict.GetValueOrDefault(exceptionType, string.Empty);
        }
    }
}
