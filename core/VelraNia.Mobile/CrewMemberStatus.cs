/*
 * A crew member's clock state: clocked in, clocked out or on break.
 */
namespace VelraNia.Mobile
{
	public enum CrewMemberStatus
	{
		ClockedIn,
		ClockedOut,
		OnBreak,
	}
}
