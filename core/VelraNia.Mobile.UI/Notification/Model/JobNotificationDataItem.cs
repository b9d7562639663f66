/*
 * List item for a new comment on a followed job, typed FollowJob. A tap uses JobId to reopen the
 * job, and the driver takes Title and Color from that job.
 */
namespace VelraNia.Mobile.UI.Notification.Model
{
    using VelraNia.Mobile.Domain;

    public class JobNotificationDataItem : NotificationDataItem
    {
        public int JobId { get; }
        public string Description { get; }

        public string Time { get; }

        public string Color { get; }


        public Comment Comment { get; }

        public JobNotificationDataItem(int jobID, string color, string title, string description, string time, Comment comment)
            : base(title, NotificationItemType.FollowJob)
        {
            this.Description = description;
            this.Time = time;
            this.Color = color;
            this.JobId = jobID;
            this.Comment = comment;
        }
    }
}
