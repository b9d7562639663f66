/*
 * Options for notifying about a schedule change: email, push, and a count of days.
 */
namespace VelraNia.Mobile.Models
{
	public  class ScheduleEventChangeNotificationModel
	{
		public bool SendEmail { get; set; }

		public bool SendPushNotification { get; set; }

		public int Days { get; set; }
	}
}
