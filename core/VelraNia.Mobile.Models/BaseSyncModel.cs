using System;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Creation, update and deletion dates; the last two are nullable.
	/// </summary>
	public class BaseSyncModel
	{
		public DateTime DateCreated { get; set; }

		public DateTime? DateUpdated { get; set; }

		public DateTime? DateDeleted { get; set; }
	}
}
