using System;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Carries the time of the last sync for a sync package request.
	/// </summary>
	public class SyncPackageRequestModel
	{
		public DateTime LastSync { get; set; }
	}
}
