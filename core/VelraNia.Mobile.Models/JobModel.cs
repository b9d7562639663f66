using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Job with an optional customer, stage, address, geofence and attachments, and each of these
	/// may be null. The employee restriction type is a byte, while the task restriction type is an
	/// int.
	/// </summary>
	public class JobModel
	{
		public int JobId { get; set; }

		public string Name { get; set; }

		public string JobNumber { get; set; }

		public string Description { get; set; }

		public string JobColor { get; set; }

		public int? CustomerId { get; set; }

		public bool IsActive { get; set; }

		public DateTime? DateDeleted { get; set; }

		public byte RestrictionTypeEmployee { get; set; }

		public int RestrictionTypeTask { get; set; }

		public List<int> RestrictEmployeeIdsList { get; set; }

		public List<int> RestrictTaskIdsList { get; set; }

		public List<int> RestrictGroupIds { get; set; }

		public JobStageModel JobStage { get; set; }

		public JobAddressModel JobAddress { get; set; }

		public GeofenceModel Geofence { get; set; }

		public IEnumerable<AttachmentModel> Attachments { get; set; }
	}
}
