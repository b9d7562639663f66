/*
 * Names the destinations that the app's menu can select.
 */
namespace VelraNia.Mobile.Models
{
	public enum MenuType
	{
		Clock,
		Crew,
		Schedule,
		Settings,
		Sync,
		TimeSheet,
		WhosWorkingNow,
		Kiosk,
		TimeOff,
		Support,
		Notification,
		Quote
    }
}
