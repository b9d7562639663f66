/*
 * View model for one clock event. It holds times, employee, job and task, positions, breaks,
 * attachments, exceptions, GPS locations and edits, and adds display strings for times and
 * durations. ToModel copies it into the API ClockEventModel and converts each child list that is
 * present into its API type. Child lists left null stay unset on the result. Status supplies
 * approval state through inheritance.
 */
using VelraNia.Locale.DateTimeLocale;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.Mobile;
using System;
using System.Collections.Generic;
using System.Linq;
using ApiVelrania = VelraNia.Mobile.Models;

namespace VelraNia.Mobile.UI.Models
{
    /// <summary>
    /// Inherits CurrentStatus and Result from Status; ToModel does not copy them.
    /// </summary>
    public class ClockEventModel : Status
    {
        public int ClockEventId { get; set; }
        /// <summary>
        /// A DateTimeOffset; the formatted properties below read its DateTime part, the time under
        /// its own offset.
        /// </summary>
        public DateTimeOffset Start { get; set; }
        public DateTimeOffset End { get; set; }
        public int EmployeeId { get; set; }
        public string EmployeeName { get; set; }
        public string EmployeeColor { get; set; }
        public int JobId { get; set; }
        public string JobName { get; set; }
        public int TaskId { get; set; }
        public string TaskName { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// Drives DurationFormatted, while Minutes drives DurationTotalMinutesFormatted.
        /// </summary>
        public int MinutesBillable { get; set; }
        public int Minutes { get; set; } //total minutes
        public byte EventType { get; set; }
        public PositionModel StartPosition { get; set; }
        public PositionModel EndPosition { get; set; }
        public List<ClockEventBreakModel> Breaks { get; set; }
        public IEnumerable<AttachmentModel> Attachments { get; set; }
        public List<ClockExceptionModel> Exceptions { get; set; }
        public List<GpsTrakLocationModel> Locations { get; set; }
        public List<ApiVelrania.Mobile.ClockEventEdit> Edits { get; set; }

        public string GeolocationError { get; set; }

        public int? PreviousClockEventId { get; set; }

        public int? ActingEmployeeId { get; set; }

        /// <summary>
        /// The clock time under the stored offset, not converted to device local time, written in
        /// the current culture's short time pattern.
        /// </summary>
        public string StartFormatted { get { return Start.DateTime.ToShortTimeString(); } }
        public string EndFormatted { get { return End.DateTime.ToShortTimeString(); } }

        public string DurationFormatted
        {
            get
            {
                // The span is split into days, hours and minutes; 1500 minutes gives "1d 1h 00m"
                // and 90 gives "1h 30m".
                var span = TimeSpan.FromMinutes(MinutesBillable);

                if (span.Days > 0)
                    return string.Format("{0}d {1}h {2:D2}m", span.Days, span.Hours, span.Minutes);
                return string.Format("{0}h {1:D2}m", span.Hours, span.Minutes);
            }
        }

        public string DurationTotalMinutesFormatted
        {
            get
            {
                // Only the hour and minute parts of the span are shown; 125 minutes gives "2h
                // 05m".
                var span = TimeSpan.FromMinutes(Minutes);
                return string.Format("{0}h {1:D2}m", span.Hours, span.Minutes);
            }
        }

        /// <summary>
        /// Copies scalar fields directly and positions through ToPositionModel. Each child list is
        /// converted only when non-null. Edits, GeolocationError and status are not copied.
        /// </summary>
        public ApiVelrania.ClockEventModel ToModel()
        {
            var toReturn = new ApiVelrania.ClockEventModel
            {
                ClockEventId = ClockEventId,
                EmployeeColor = EmployeeColor,
                EmployeeId = EmployeeId,
                EmployeeName = EmployeeName,
                End = End,
                EndPosition = EndPosition.ToPositionModel(),
                Start = Start,
                StartPosition = StartPosition.ToPositionModel(),
                EventType = EventType,
                JobId = JobId,
                JobName = JobName,
                Minutes = Minutes,
                MinutesBillable = MinutesBillable,
                Notes = Notes,
                PreviousClockEventId = PreviousClockEventId,
                TaskId = TaskId,
                TaskName = TaskName,
                ActingEmployeeId = ActingEmployeeId
            };

            if (Breaks != null)
            {
                // Break times go out as UTC DateTime values through UtcDateTime, so 09:00 at
                // +02:00 becomes 07:00 UTC.
                toReturn.Breaks = Breaks.ConvertAll(x => new ApiVelrania.BreakModel
                {
                    BreakType = x.BreakType,
                    ClockEventBreakId = x.ClockEventBreakId,
                    ClockEventId = x.ClockEventId,
                    End = x.End.UtcDateTime,
                    EndPosition = x.EndPosition.ToPositionModel(),
                    Start = x.Start.UtcDateTime,
                    StartPosition = x.StartPosition.ToPositionModel(),
                    IsPaid = x.IsPaid,
                    Minutes = x.Minutes
                });
            }

            if (Attachments != null)
            {
                // Attachment dates and blob fields are copied as they stand; ThumbnailUrl,
                // LocalPath and the display fields are not sent.
                toReturn.Attachments = Attachments.Select(x => new ApiVelrania.AttachmentModel
                {
                    AttachmentId = x.AttachmentId,
                    BlobName = x.BlobName,
                    BlobUrl = x.BlobUrl,
                    FileName = x.FileName,
                    SizeBytes = x.SizeBytes > int.MaxValue ? int.MaxValue : x.SizeBytes,
                    DateCreated = x.DateCreated
                }).ToList();
            }

            if (Exceptions != null)
            {
                // Each exception is rebuilt field by field; ExceptionMessage is computed and needs
                // no copy.
                toReturn.Exceptions =
                    Exceptions.Select(
                        x =>
                            new ApiVelrania.ClockExceptionModel
                            {
                                ClockEventId = x.ClockEventId,
                                ClockExceptionId = x.ClockExceptionId,
                                DateCreated = x.DateCreated,
                                DateResolved = x.DateResolved,
                                EmployeeId = x.EmployeeId,
                                ExceptionType = x.ExceptionType,
                                Notes = x.Notes,
                                ScheduleEventId = x.ScheduleEventId
                            }).ToList();
            }

            if (Locations != null)
            {
                // Coordinates and accuracy are cast from double to decimal. ClockEventId and
                // EmployeeId come from this event, not from the location.
                toReturn.Locations = Locations.Select(x => new ApiVelrania.LocationModel
                {
                    Accuracy = (decimal)x.Accuracy,
                    ClockEventId = ClockEventId,
                    EmployeeId = EmployeeId,
                    Latitude = (decimal)x.Latitude,
                    Longitude = (decimal)x.Longitude,
                    TimeStamp = x.UtcTimeStamp
                }).ToList();
            }

            return toReturn;
        }
    }

    /// <summary>
    /// Approval state shared by models that inherit it.
    /// </summary>
    public class Status
    {
        public CSApprovalStatus CurrentStatus { get; set; }
        public CSApprovalResult Result { get; set; }
    }
}
