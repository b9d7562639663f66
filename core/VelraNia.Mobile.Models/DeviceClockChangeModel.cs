namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Has no members, so an instance carries no data beyond its type.
	/// </summary>
	public class DeviceClockChangeModel
	{
	}
}
