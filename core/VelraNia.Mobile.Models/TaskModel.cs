/*
 * A task with a name, a code, sync fields and employee restrictions: RestrictionTypeEmployee as a
 * byte, plus employee and group id lists. The older string form RestrictEmployeeIds is kept
 * alongside the list.
 */
using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	public class TaskModel : BaseSyncModel
	{
		public int TaskId { get; set; }

		public string Name { get; set; }

		public string Code { get; set; }

		public byte RestrictionTypeEmployee { get; set; }

		// Deprecated. Kept for backwards compatability with older mobile app versions
		[System.Obsolete("This property is no longer used in mobile app versions beyond 2.8.*. Use 'RestrictEmployeeIdsList' instead.")]
		public string RestrictEmployeeIds { get; set; }

		/// <summary>
		/// No default is set, so this list stays null until assigned.
		/// </summary>
		public List<int> RestrictEmployeeIdsList { get; set; }

		public List<int> RestrictGroupIds { get; set; }

		public bool IsActive { get; set; }
	}
}
