using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	public class GroupModel
	{
		public int GroupId { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Stored as a byte. The GroupType enum names its values, with 0 as Default.
		/// </summary>
		public byte GroupType { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime? DateUpdated { get; set; }

		public DateTime? DateDeleted { get; set; }

		public List<int> EmployeeIds { get; set; }
	}
}
