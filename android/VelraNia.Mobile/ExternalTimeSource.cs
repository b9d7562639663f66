/*
 * Sources that an external time can come from, with fixed numeric values 0 and 1.
 */
namespace VelraNia.Mobile
{
	public enum ExternalTimeSource
	{
		VelraNia = 0,
		Geolocation = 1
	}
}
