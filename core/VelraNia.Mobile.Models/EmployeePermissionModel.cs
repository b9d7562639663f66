using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Permission flags for one employee. The restriction id lists are plain lists and may be null
	/// when unset.
	/// </summary>
	public class EmployeePermissionModel
	{
		public int EmployeeId { get; set; }

		public bool MobileJobAdd { get; set; }

		public bool MobileTaskAdd { get; set; }

		public bool MobileCrewManage { get; set; }

		public bool LocationServicesRequired { get; set; }

		/// <summary>
		/// AuthenticatedUser exposes this value as GpsTrakEnabled.
		/// </summary>
		public bool LocationInBackground { get; set; }

		public bool EditOwnTime { get; set; }

		public bool EditOwnTimeNotes { get; set; }

		public bool ViewWhosWorking { get; set; }

		public bool ViewTimeSheets { get; set; }

		public bool EditTimeSheets { get; set; }

		public bool ViewSchedules { get; set; }

		public bool EditSchedules { get; set; }

		public bool KioskEnabled { get; set; }

		/// <summary>
		/// Holds a KioskRole value stored as a byte, which is that enum's underlying type.
		/// </summary>
		public byte KioskRole { get; set; }

		public bool RequirePhotoCapture { get; set; }

		public bool UsesTimeOff { get; set; }

		public bool EditJobs { get; set; }

		public bool EditCustomers { get; set; }

		public bool ViewQuotes { get; set; }

		public bool EditQuotes { get; set; }

		public bool ViewInvoices { get; set; }

		public bool EditInvoices { get; set; }

		public bool ApproveTime { get; set; }

		public byte RestrictionTypeEmployee { get; set; }

		public List<int> RestrictEmployeeIds { get; set; }

		public List<int> RestrictGroupIds { get; set; }
	}
}
