using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Inherits from Status.
	/// </summary>
	public class ClockEventModel : Status
	{
		public int ClockEventId { get; set; }

		public int EmployeeId { get; set; }

		public string EmployeeName { get; set; }

		public string EmployeeColor { get; set; }

		/// <summary>
		/// Start and End carry an offset, while DeviceUtcTime is a plain DateTime.
		/// </summary>
		public DateTimeOffset Start { get; set; }

		/// <summary>
		/// Nullable, while Start is required.
		/// </summary>
		public DateTimeOffset? End { get; set; }

		public int? JobId { get; set; }

		public string JobName { get; set; }

		public string JobNumber { get; set; }

		public int? TaskId { get; set; }

		public string TaskName { get; set; }

		public string Notes { get; set; }

		public int Minutes { get; set; }

		public int MinutesBillable { get; set; }

		/// <summary>
		/// A plain int, not typed as ClockEventAction.
		/// </summary>
		public int EventType { get; set; }

		public int? PreviousClockEventId { get; set; }

		public int? ActingEmployeeId { get; set; }

		public DateTime DeviceUtcTime { get; set; }

		/// <summary>
		/// Offset and zone id are stored separately at start and end. A shift can start and end in
		/// different zones.
		/// </summary>
		public TimeSpan? StartTimeZoneOffset { get; set; }

		public string StartTimeZoneId { get; set; }

		public TimeSpan? EndTimeZoneOffset { get; set; }

		public string EndTimeZoneId { get; set; }

		public PositionModel StartPosition { get; set; }

		public PositionModel EndPosition { get; set; }

		public List<BreakModel> Breaks { get; set; }

		public List<AttachmentModel> Attachments { get; set; }

		public List<ClockExceptionModel> Exceptions { get; set; }

		public List<LocationModel> Locations { get; set; }

		public List<ClockEventTimeChangeModel> TimeChanges { get; set; }

		/// <summary>
		/// Mobile.ClockEventEdit is resolved relative to this namespace.
		/// </summary>
		public List<Mobile.ClockEventEdit> Edits { get; set; }

		public List<Attestation.ResponseModel> AttestationResponses { get; set; }

		/// <summary>
		/// Job and Task sit beside the JobId, JobName, TaskId and TaskName fields.
		/// </summary>
		public JobModel Job { get; set; }

		public TaskModel Task { get; set; }
	}
}
