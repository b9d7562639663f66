/*
 * Kinds of boundary transition reported with a bounds-crossed event.
 */
namespace VelraNia.Mobile.Geofencing
{
	public enum CSTransitionType
	{
		Enter,
		Exit,
		Dwell,
		Unknown,
		InitialEnter
	}
}
