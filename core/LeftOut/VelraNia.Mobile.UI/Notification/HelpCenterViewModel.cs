/*
 * Defines the rows of a notification list. A base item holds a title and a NotificationItemType
 * tag. Each subclass constructor fixes that tag: TaggedComment for comment items, FollowJob for
 * job items, FollowCustomer for customer items and Header for section headers. The subclasses add
 * read-only job, comment, time and colour data, so list code can branch on the tag instead of the
 * runtime type.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.UI.Notification
{
    public class CommentNotificationDataItem : NotificationDataItem
    {
		public int JobId { get; }
		public string UserIntial { get; }
		public string Description { get; }
		public string Time { get; }
		public string Color { get; }
		public Comment Comment { get; }

		/// <summary>
		/// The parameter order differs from the property order: the initial comes sixth and is
		/// stored in UserIntial, so callers pass color before title.
		/// </summary>
		public CommentNotificationDataItem(int jobId, string color, string title, string description, string time, string initial, Comment comment) : base(title, NotificationItemType.TaggedComment)
		{
			Description = description;
			Time = time;
			Color = color;
			UserIntial = initial;
			JobId = jobId;
			Comment = comment;
		}
    }

	public class JobNotificationDataItem : NotificationDataItem
	{
		public int JobId { get; }
		public string Description { get; }
		public string Time { get; }
		public string Color { get; }
		public Comment Comment { get; }

		public JobNotificationDataItem(int jobID, string color, string title, string description, string time, Comment comment) : base(title, NotificationItemType.FollowJob)
		{
			Description = description;
			Time = time;
			Color = color;
			JobId = jobID;
			Comment = comment;
		}
	}

	/// <summary>
	/// Unlike the job-based items, this one carries a comment id and a CustomerType but no colour.
	/// </summary>
	public class CustomerNotificationDataItem : NotificationDataItem
	{
		public int CommentID { get; }
		public string Description { get; }
		public string Time { get; }
		public Comment Comment { get; }
		public CustomerType CustomerType { get; }

		public CustomerNotificationDataItem(int commentID, string title, string description, string time, CustomerType customerType, Comment comment) : base(title, NotificationItemType.FollowCustomer)
		{
			Description = description;
			Time = time;
			CommentID = commentID;
			Comment = comment;
			CustomerType = customerType;
		}
	}

    public class HeaderNotificationItem : NotificationDataItem
    {
        public HeaderNotificationItem(string title) : base(title, NotificationItemType.Header)
        {
        }
    }

    public class NotificationDataItem
    {
		/// <summary>
		/// This is a public field rather than a get-only property, so unlike Title it can be
		/// reassigned after construction.
		/// </summary>
		public NotificationItemType NotificationItemType;
        public string Title { get; }

        public NotificationDataItem(string title, NotificationItemType type)
        {
            Title = title;
			NotificationItemType = type;
        }
    }
}
