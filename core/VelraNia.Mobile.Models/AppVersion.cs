namespace VelraNia.Mobile.Models
{
	public class AppVersion
	{
		/// <summary>
		/// Both values are plain ints, so they can be compared with &lt; and &gt;.
		/// </summary>
		public AppVersion(int currentVersion, int minimumSupportedVersion)
		{
			CurrentVersion = currentVersion;
			MinimumSupportedVersion = minimumSupportedVersion;
		}

		public int CurrentVersion { get; set; }

		public int MinimumSupportedVersion { get; set; }
	}
}
