/*
 * Record of a clock exception for an employee, optionally tied to a clock event or schedule event,
 * with a resolution date. The integer constants are the known values of the byte ExceptionType,
 * and ExceptionMessage maps that byte to a display text.
 */
using System;

namespace VelraNia.Mobile.Models
{
    public class ClockExceptionModel
    {
        /// <summary>
        /// These constants run from 0 to 10 and are compared against the byte ExceptionType in
        /// GetExceptionMessage.
        /// </summary>
        public const int EarlyIn = 0;
        public const int LateIn = 1;
        public const int EarlyOut = 2;
        public const int LateOut = 3;
        public const int MissingIn = 4;
        public const int MissingOut = 5;
        public const int UnScheduledTime = 6;
        public const int OutOfBounds = 7;
        public const int MockLocation = 8;
        public const int UnRecognizedFace = 9;
        public const int UnapprovedTime = 10;

        public int ClockExceptionId { get; set; }
        public int EmployeeId { get; set; }
        public int? ClockEventId { get; set; }
        public int? ScheduleEventId { get; set; }
        public string Notes { get; set; }
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// Null while the exception is unresolved.
        /// </summary>
        public DateTime? DateResolved { get; set; }
        public byte ExceptionType { get; set; }
        /// <summary>
        /// Worked out again on every read, so it always follows the current ExceptionType.
        /// </summary>
        public string ExceptionMessage { get { return GetExceptionMessage(); } }

        /// <summary>
        /// The switch compares the byte with the int constants; 9, for example, gives "Unrecognized
        /// Face", and any value above 10 falls to default and returns an empty string rather than
        /// null.
        /// </summary>
        private string GetExceptionMessage()
        {
            switch (ExceptionType)
            {
                case EarlyIn:
                    return "Early Clock In";
                case EarlyOut:
                    return "Early Clock Out";
                case LateIn:
                    return "Late Clock In";
                case LateOut:
                    return "Late Clock Out";
                case MissingIn:
                    return "Missing Clock In";
                case MissingOut:
                    return "Missing Clock Out";
                case MockLocation:
                    return "Location Tampering Detected";
                case OutOfBounds:
                    return "Out of Bounds (GPSFence™)";
                case UnScheduledTime:
                    return "Unscheduled Shift";
                case UnRecognizedFace:
                    return "Unrecognized Face";
                case UnapprovedTime:
                    return "Unapproved Time";
                default:
                    return string.Empty;
            }
        }
    }
}
