/*
 * Kinds of rows in a notification list, including header rows.
 */
namespace VelraNia.Mobile.UI.Notification
{
    public enum NotificationItemType
	{
		TaggedComment, // 0
		FollowJob, // 1
		Header, // 2
		FollowCustomer // 3
	}
}
