/*
 * Holds one clock-in to clock-out span as a SQLite row, with job, task, position, time zone and
 * sync columns, plus child lists (breaks, locations, attachments, exceptions, time changes,
 * attestation responses) that are marked Ignore and so are not stored with the row. ToModel
 * flattens the row and those lists into a Models.ClockEventModel, taking its minute count from
 * GetDuration. Most computed properties work their values out from the columns on every read, but
 * JobNameAndNumber and TaskNameAndCode keep their first result. AreDifferent compares the stored
 * columns of two copies.
 */
using VelraNia.Mobile.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Models = VelraNia.Mobile.Models;
using DomainAttestation = VelraNia.Mobile.Domain.Attestation;
using ModelAttestation = VelraNia.Mobile.Models.Attestation;

namespace VelraNia.Mobile.Domain
{
    public class ClockEvent : IDataAccessCompare<ClockEvent>
    {
        /// <summary>
        /// Byte codes for EventType; ToModel copies the raw byte without checking it against these
        /// values.
        /// </summary>
        public const byte EventTypeWeb = 0;
        public const byte EventTypeManual = 1;
        public const byte EventTypeStub = 2;
        public const byte EventTypeMobile = 3;
        public const byte EventTypeCrew = 4;
        public const byte EventTypeKiosk = 5;

        #region addl props

        /// <summary>
        /// Caches for JobNameAndNumber and TaskNameAndCode; null means not yet computed, and an
        /// empty result is also kept, so later changes to Job, Task or the name fields are not
        /// picked up.
        /// </summary>
        private string _jobNameAndNumber;
        private string _taskNameAndCode;

        #endregion addl props

        #region sqlite columns

        /// <summary>
        /// SQLite's own auto-increment key, separate from ClockEventId, and left out of
        /// AreDifferent.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int LocalId { get; set; }

        /// <summary>ClockEventId</summary>
        public int ClockEventId { get; set; }
        /// <summary>Marks whether this event has been synced to the server or not.</summary>
        public bool IsSynced { get; set; }

        public int EmployeeId { get; set; }

        public int JobId { get; set; }
        public string JobName { get; set; }
        public string JobNumber { get; set; }

        public int TaskId { get; set; }
        public string TaskName { get; set; }
        public string TaskCode { get; set; }

        /// <summary>PK for this table on the server.</summary>
        public int? PreviousClockEventId { get; set; }

        /// <summary>PK for this table in the SQLite data store.</summary>
        public int? LocalPreviousClockEventId { get; set; }

        public int? ActingEmployeeId { get; set; }

        public string Notes { get; set; }

        public DateTime Start { get; set; }
        /// <summary>
        /// A null End means the event is still open: Duration returns zero, GetDuration counts up
        /// to the current UTC time, EndPosition returns null and EndFormatted is empty.
        /// </summary>
        public DateTime? End { get; set; }

        public byte EventType { get; set; }

        #region Positions

        /// <summary>
        /// A zero latitude together with a zero longitude, or a zero accuracy, makes StartPosition
        /// and EndPosition treat the point as having no fix.
        /// </summary>
        public double StartLatitude { get; set; }

        public double StartLongitude { get; set; }

        public double StartPositionAccuracy { get; set; }

        public bool StartPositionPending { get; set; }

        public int StartPositionStatusCode { get; set; }

        public double EndLatitude { get; set; }

        public double EndLongitude { get; set; }

        public double EndPositionAccuracy { get; set; }

        public bool EndPositionPending { get; set; }

        public int EndPositionStatusCode { get; set; }

        /// <summary>
        /// Enum views over the int status code columns, so only the codes are stored.
        /// </summary>
        [Ignore]
        public Models.PositionStatus StartPositionStatus
        {
            get { return (Models.PositionStatus)StartPositionStatusCode; }
            set { StartPositionStatusCode = (int)value; }
        }

        [Ignore]
        public Models.PositionStatus EndPositionStatus
        {
            get { return (Models.PositionStatus)EndPositionStatusCode; }
            set { EndPositionStatusCode = (int)value; }
        }

        #endregion Positions

        public DateTime CreatedDate { get; set; }

        /// <summary>DateTime of when this model was last modified.</summary>
        public DateTime? UpdatedDate { get; set; }

        /// <summary>Timestamp representing when this clock event was last modified, or created if never modified.</summary>
        [Ignore]
        public DateTime TimeStamp => UpdatedDate ?? CreatedDate;

        public bool IsFromThisDevice { get; set; }

        public bool IsTaskSwitch { get; set; }

        public bool ShowClockoutOnTimeline { get; set; } = true;

        /// <summary>
        /// Time zone columns are copied by ToModel but not compared by AreDifferent.
        /// </summary>
        public TimeSpan? StartTimeZoneOffset { get; set; }

        public string StartTimeZoneId { get; set; }

        public TimeSpan? EndTimeZoneOffset { get; set; }

        public string EndTimeZoneId { get; set; }
        #endregion sqlite columns

        #region computed properties

        /// <summary>
        /// When Job or Task is set, the name and code properties below read from it instead of the
        /// stored strings.
        /// </summary>
        [Ignore] //ignore for SQLite persistance
        public Job Job { get; set; }

        [Ignore]
        public TaskCode Task { get; set; }

        /// <summary>
        /// Child lists start empty rather than null, but they can be set to null, which is why
        /// ToModel and the break properties check them.
        /// </summary>
        [Ignore]
        public List<ClockException> Exceptions { get; set; } = new List<ClockException>();

        [Ignore]
        public List<ClockEventBreak> Breaks { get; set; } = new List<ClockEventBreak>();

        [Ignore]
        public List<ClockEventLocation> Locations { get; set; } = new List<ClockEventLocation>();

        [Ignore]
        public List<ClockEventAttachment> Attachments { get; set; } = new List<ClockEventAttachment>();

        [Ignore]
        public List<ClockEventFaceAttachment> FaceAttachments { get; set; } = new List<ClockEventFaceAttachment>();

        [Ignore]
        public IReadOnlyCollection<ClockEventTimeChange> TimeChanges { get; set; } = new List<ClockEventTimeChange>();

        [Ignore]
        public IReadOnlyCollection<DomainAttestation.Response> AttestationResponses { get; set; } = new List<DomainAttestation.Response>();

        [Ignore]
        public TimeSpan TotalTimeChangeDelta
        {
            get
            {
                var timeChanges = this.TimeChanges;
                // Adds the Delta of every time change; for deltas of +15 and -5 minutes this gives
                // 10 minutes, and a null collection gives zero.
                return TimeSpan.FromTicks(timeChanges?.Sum(tc => tc.Delta.Ticks) ?? 0);
            }
        }
        #endregion computed properties

        #region Conversion methods

        public Models.ClockEventModel ToModel()
        {
            // EmployeeName is always empty and DeviceUtcTime is stamped when the call is made;
            // GetDuration already returns whole minutes, so the int cast of its TotalMinutes drops
            // nothing.
            var model = new Models.ClockEventModel()
            {
                ClockEventId = this.ClockEventId,
                EmployeeId = this.EmployeeId,
                EmployeeName = string.Empty,
                End = this.End,
                JobId = this.JobId,
                JobName = this.JobName,
                Notes = this.Notes,
                EventType = this.EventType,
                Start = this.Start,
                TaskId = this.TaskId,
                TaskName = this.TaskName,
                Minutes = (int)this.GetDuration().TotalMinutes,
                PreviousClockEventId = this.PreviousClockEventId,
                DeviceUtcTime = DateTime.UtcNow,
                ActingEmployeeId = this.ActingEmployeeId,
                StartTimeZoneId = this.StartTimeZoneId,
                StartTimeZoneOffset = this.StartTimeZoneOffset,
                EndTimeZoneId = this.EndTimeZoneId,
                EndTimeZoneOffset = this.EndTimeZoneOffset
            };

            // When there is no position, the model still gets a PositionModel that carries only
            // the NotSupported status.
            if (this.StartPosition != null)
            {
                model.StartPosition = new Models.PositionModel
                {
                    Accuracy = this.StartPosition.Accuracy,
                    Latitude = this.StartPosition.Latitude,
                    Longitude = this.StartPosition.Longitude,
                    PositionStatus = this.StartPositionStatus
                };
            }
            else
            {
                model.StartPosition = new Models.PositionModel
                {
                    PositionStatus = Models.PositionStatus.NotSupported
                };
            }

            // EndPosition is null while the event is open, so an open event sends an end position
            // with NotSupported status.
            if (this.EndPosition != null)
            {
                model.EndPosition = new Models.PositionModel
                {
                    Accuracy = this.EndPosition.Accuracy,
                    Latitude = this.EndPosition.Latitude,
                    Longitude = this.EndPosition.Longitude,
                    PositionStatus = this.EndPositionStatus
                };
            }
            else
            {
                model.EndPosition = new Models.PositionModel
                {
                    PositionStatus = Models.PositionStatus.NotSupported
                };
            }

            // Breaks, attachments, exceptions, locations and time changes are mapped only when
            // non-empty; otherwise the model property is left unassigned.
            if (this.Breaks != null && this.Breaks.Any())
            {
                model.Breaks = this.Breaks.Select(x => x.ToModel()).ToList();
            }

            if (this.Attachments != null && this.Attachments.Any())
            {
                // An attachment link without its Attachment loaded is still sent with its
                // AttachmentId, null names, size 0 and the current UTC time as its creation date.
                model.Attachments = this.Attachments.Select(x => new Models.AttachmentModel()
                {
                    BlobName = x.Attachment?.BlobName,
                    AttachmentId = x.AttachmentId,
                    DateCreated = x.Attachment?.DateCreated ?? DateTime.UtcNow,
                    FileName = x.Attachment?.FileName,
                    SizeBytes = x.Attachment?.SizeBytes ?? 0
                })
                .ToList();
            }

            if (Exceptions != null && Exceptions.Any())
            {
                model.Exceptions = Exceptions.Select(x => new Models.ClockExceptionModel()
                {
                    ClockEventId = this.ClockEventId,
                    EmployeeId = x.EmployeeId,
                    ExceptionType = x.ExceptionType
                })
                .ToList();
            }

            if (!Locations.IsNullOrEmpty())
            {
                // Coordinates and accuracy are converted from double to decimal, and only the
                // DateTime part of each location's TimeStamp is sent, with the zone sent
                // separately in the offset and id fields.
                model.Locations = Locations.Select(x => new Models.LocationModel()
                {
                    Accuracy = (decimal)x.Accuracy,
                    ClockEventId = x.ClockEventId,
                    EmployeeId = x.EmployeeId,
                    Latitude = (decimal)x.Latitude,
                    Longitude = (decimal)x.Longitude,
                    TimeStamp = x.TimeStamp.DateTime,
                    TimeZoneOffset = x.TimeZoneOffset,
                    TimeZoneId = x.TimeZoneId
                })
                .ToList();
            }
            
            if (TimeChanges != null && TimeChanges.Any())
            {
                model.TimeChanges = TimeChanges.Select(x => new Models.ClockEventTimeChangeModel()
                {
                    Delta = x.Delta,
                    TimeZoneId = x.TimeZoneId,
                    ActingEmployeeId = x.ActingEmployeeId
                }).ToList();
            }

            if (Exceptions != null && Exceptions.Any())
            {
                model.Exceptions = Exceptions.Select(x => new Models.ClockExceptionModel()
                    {
                        ClockEventId = this.ClockEventId,
                        EmployeeId = x.EmployeeId,
                        ExceptionType = x.ExceptionType
                    })
                    .ToList();
            }

            // Only null is checked here, so an empty collection gives the model an empty list
            // rather than leaving the property unassigned.
            if (AttestationResponses != null)
            {
                model.AttestationResponses = AttestationResponses
                    .Select(r => r.ToModel())
                    .ToList();
            }

            return model;
        }

        #endregion Conversion methods

        #region position

        [Ignore]
        public Location StartPosition
        {
            get
            {
                // For example, latitude 0 with longitude 12.5 and accuracy 5 gives a full
                // Location, while latitude 40, longitude -74 and accuracy 0 gives a Location that
                // holds only the status.
                return
                    (this.StartLatitude == 0 && this.StartLongitude == 0) || this.StartPositionAccuracy == 0
                    ? new Location(this.StartPositionStatus)
                    : new Location
                    {
                        Latitude = this.StartLatitude,
                        Longitude = this.StartLongitude,
                        Accuracy = this.StartPositionAccuracy,
                        GeolocationStatus = this.StartPositionStatus
                    };
            }
        }

        [Ignore]
        public Location EndPosition
        {
            get
            {
                // Checks End first so an open event reports no end position even if end columns
                // hold values.
                if (End.HasValue)
                {
                    return (this.EndLatitude == 0 && this.EndLongitude == 0) || this.EndPositionAccuracy == 0
                        ? new Location(this.EndPositionStatus)
                        : new Location
                        {
                            Latitude = this.EndLatitude,
                            Longitude = this.EndLongitude,
                            Accuracy = this.EndPositionAccuracy,
                            GeolocationStatus = this.EndPositionStatus
                        };
                }
                return null;
            }
        }

        #endregion position

        #region Computed Convenience Props

        [Ignore]
        public string JobNameAndNumber
        {
            get
            {
                // Computed only on first read and then reused from the field.
                if (_jobNameAndNumber == null)
                {
                    if (Job != null)
                    {
                        _jobNameAndNumber = Job.NameAndNumber;
                    }
                    else
                    {
                        // Joins the trimmed non-blank parts with " - ": a name and number give
                        // "Main St - 1042", a name alone gives "Main St", and neither gives an
                        // empty string.
                        var items = new List<string>();

                        if (!string.IsNullOrWhiteSpace(JobName))
                        {
                            items.Add(JobName.Trim());
                        }

                        if (!string.IsNullOrWhiteSpace(JobNumber))
                        {
                            items.Add(JobNumber.Trim());
                        }

                        _jobNameAndNumber = string.Join(" - ", items);
                    }
                }

                return _jobNameAndNumber;
            }
        }

        [Ignore]
        public string TaskNameAndCode
        {
            get
            {
                // Same caching and joining as JobNameAndNumber, but with the task name and code.
                if (_taskNameAndCode == null)
                {
                    if (Task != null)
                    {
                        _taskNameAndCode = Task.NameAndCode;
                    }
                    else
                    {
                        var items = new List<string>();

                        if (!string.IsNullOrWhiteSpace(TaskName))
                        {
                            items.Add(TaskName.Trim());
                        }

                        if (!string.IsNullOrWhiteSpace(TaskCode))
                        {
                            items.Add(TaskCode.Trim());
                        }

                        _taskNameAndCode = string.Join(" - ", items);
                    }
                }

                return _taskNameAndCode;
            }
        }


        [Ignore]
        public string JobNameRealTime
        {
            get
            {
                // Not cached: each read uses the current Job or JobName, trimmed, and a null or
                // empty value becomes an empty string.
                var jobName = Job != null ? Job.Name : JobName;

                if (!string.IsNullOrEmpty(jobName))
                {
                    return jobName.Trim();
                }

                return string.Empty;
            }
        }

        [Ignore]
        public string JobNumberRealTime
        {
            get
            {
                var jobNumber = Job != null ? Job.JobNumber : JobNumber;

                if (!string.IsNullOrEmpty(jobNumber))
                {
                    return jobNumber.Trim();
                }

                return string.Empty;
            }
        }


        [Ignore]
        public string TaskNameRealTime
        {
            get
            {
                var taskName = Task != null ? Task.Name : TaskName;

                if (!string.IsNullOrEmpty(taskName))
                {
                    return taskName.Trim();
                }

                return string.Empty;
            }
        }

        [Ignore]
        public string TaskCodeRealTime
        {
            get
            {
                // Whitespace-only values pass the IsNullOrEmpty check and trim to an empty string.
                var taskCode = Task != null ? Task.Code : TaskCode;

                if (!string.IsNullOrEmpty(taskCode))
                {
                    return taskCode.Trim();
                }

                return string.Empty;
            }
        }

        [Ignore]
        public string StartFormatted => Start.ToLocalTime().ToString("h:mm tt", CultureInfo.InvariantCulture);

        [Ignore]
        public string EndFormatted => End?.ToLocalTime().ToString("h:mm tt", CultureInfo.InvariantCulture) ?? string.Empty;

        /// <summary>
        /// Sums up the total break duration for this clock event.
        /// </summary>
        [Ignore]
        public TimeSpan BreaksDuration
        {
            get
            {
                if (!Breaks.IsNullOrEmpty())
                {
                    // Only closed breaks are counted; a 12:00 to 12:30 break plus one still open
                    // gives 30 minutes.
                    return TimeSpan.FromTicks(Breaks.Where(b => b != null && b.End != null).Sum(b => b.End.Value.Ticks - b.Start.Ticks));
                }
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Total duration of this clock event.
        /// </summary>
        [Ignore]
        public TimeSpan Duration
        {
            get
            {
                // Unlike GetDuration, this is zero for an open event and does not subtract breaks.
                return End != null ? new TimeSpan(End.Value.Ticks - Start.Ticks) : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Total minutes duration of this clock event, excludes breaks entirely.
        /// </summary>
        [Ignore]
        public int Minutes => GetRoundedMinutes(Duration.TotalMinutes);

        /// <summary>
        /// Total minutes for only billable minutes for this clock event, excludes only "paid" breaks
        /// </summary>
        [Ignore]
        public int MinutesBillable
        {
            get
            {
                // exclude breaks only when the employee is not paid for them
                if (HasBreaks && BreaksUnPaid != null)
                {
                    var totalUnpaidMinutes = BreaksUnPaid.Sum(x => x.Minutes);
                    return Minutes - totalUnpaidMinutes;
                }
                return Minutes;
            }
        }

        [Ignore]
        public bool HasBreaks => Breaks != null && Breaks.Count > 0;

        /// <summary>
        /// is true if we have non null locations and there are 1 or more locations
        /// </summary>
        [Ignore]
        public bool HasLocations => Locations != null && Locations.Count > 0;

        /// <summary>
        /// Returns the same list instance as Breaks, not a copy, or null when there are no breaks.
        /// </summary>
        [Ignore]
        public List<ClockEventBreak> BreaksUnPaid => HasBreaks ? Breaks : null;
        #endregion Computed Convienence Props

        #region Methods
        /// <summary>
        /// Handle rounding logic for minutesm typically we should not round minutes when calculating for multiple
        /// clock events rather we round up once we present the minutes to a user
        /// </summary>
        /// <param name="minutes"></param>
        /// <returns></returns>
        public static int GetRoundedMinutes(double minutes)
        {
            // AwayFromZero sends halves outward: 2.5 gives 3 and -2.5 gives -3, where the default
            // banker's rounding would give 2 for 2.5.
            return Convert.ToInt32(Math.Round(minutes, MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Sums up the total duration for this clock event - if the clock event is still open it will use the current UTC time.
        /// </summary>
        public TimeSpan GetDuration()
        {
            // Starts from the time elapsed since Start, then replaces it with End minus Start once
            // the event is closed.
            var ts = new TimeSpan(DateTime.UtcNow.Ticks - Start.Ticks);

            if (End != null)
            {
                ts = new TimeSpan(End.Value.Ticks - Start.Ticks);
            }

            // Subtracts closed breaks only: 9:00 to 17:00 with a 30-minute closed break gives 480
            // - 30 = 450 minutes.
            if (Breaks != null && Breaks.Count > 0)
            {
                TimeSpan breakTotal = TimeSpan.FromTicks(Breaks.Where(b => b.End != null).Sum(x => x.End.Value.Ticks - x.Start.Ticks));
                ts = ts.Subtract(breakTotal);
            }

            // The result is rounded to whole minutes, so 7.5 minutes becomes 8.
            return TimeSpan.FromMinutes(GetRoundedMinutes(ts.TotalMinutes));
        }

        public bool AreDifferent(ClockEvent data)
        {
            // Returns false only when every listed column matches; LocalId,
            // LocalPreviousClockEventId, the time zone columns and all child lists are not
            // compared, and both dates go through WithoutMilliSeconds before comparing.
            if (this.IsSynced == data.IsSynced
                && this.ClockEventId == data.ClockEventId
                && this.EmployeeId == data.EmployeeId
                && this.JobId == data.JobId
                && this.JobName == data.JobName
                && this.JobNumber == data.JobNumber
                && this.TaskId == data.TaskId
                && this.TaskName == data.TaskName
                && this.TaskCode == data.TaskCode
                && this.PreviousClockEventId == data.PreviousClockEventId
                && this.ActingEmployeeId == data.ActingEmployeeId
                && this.Notes == data.Notes
                && this.Start == data.Start
                && this.End == data.End
                && this.EventType == data.EventType
                && this.StartLatitude == data.StartLatitude
                && this.StartLongitude == data.StartLongitude
                && this.StartPositionAccuracy == data.StartPositionAccuracy
                && this.StartPositionPending == data.StartPositionPending
                && this.StartPositionStatusCode == data.StartPositionStatusCode
                && this.EndLatitude == data.EndLatitude
                && this.EndLongitude == data.EndLongitude
                && this.EndPositionAccuracy == data.EndPositionAccuracy
                && this.EndPositionPending == data.EndPositionPending
                && this.EndPositionStatusCode == data.EndPositionStatusCode
                && this.CreatedDate.WithoutMilliSeconds() == data.CreatedDate.WithoutMilliSeconds()
                && this.UpdatedDate.WithoutMilliSeconds() == data.UpdatedDate.WithoutMilliSeconds()
                && this.IsFromThisDevice == data.IsFromThisDevice
                && this.IsTaskSwitch == data.IsTaskSwitch
                && this.ShowClockoutOnTimeline == data.ShowClockoutOnTimeline
               )
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
