namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Region around Latitude and Longitude with a Radius, and separate action flags for enter and
	/// exit.
	/// </summary>
	public class GeofenceModel
	{
		public string Identifier { get; set; }

		public double Latitude { get; set; }

		public double Longitude { get; set; }

		public double Radius { get; set; }

		public CSRegionActionFlags EnterActions { get; set; }

		public CSRegionActionFlags ExitActions { get; set; }
	}
}
