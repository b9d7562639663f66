using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// One device installation, given by its id, platform, handle and a list of tags.
	/// </summary>
	public class DeviceInstallationModel
	{
		public string InstallationId { get; set; }

		public string Platform { get; set; }

		public string Handle { get; set; }

		public List<string> Tags { get; set; }
	}
}
