/*
 * Holds the email settings screen state. The section labels are fixed through the constructor,
 * while the two selections and the position-to-option map stay settable, so the driver can fill
 * them after loading and the view can change them before saving.
 */
using System.Collections.Generic;

using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.UI.Notification
{
    public class EmailSettingsViewModel
    {
		public EmailNotificationType TaggedSelection { get; set; }
		public EmailNotificationType FollowedSelection { get; set; }

		public string FollowTitle { get; }
		public string FollowDescription { get; }
		public string TaggedTitle { get; }
		public string TaggedDescription { get; }

		public Dictionary<int, EmailSettingsOption> PositionMap { get; set; }

        public EmailSettingsViewModel(string followTitle, string followDescription, string taggedTitle, string taggedDescription)
        {
			FollowTitle = followTitle;
			FollowDescription = followDescription;
			TaggedTitle = taggedTitle;
			TaggedDescription = taggedDescription;
        }
    }

	/// <summary>
	/// Pairs a notification type with the text shown for it in a picker row.
	/// </summary>
	public class EmailSettingsOption
	{
		public EmailNotificationType NotificationType { get; }

		public string Description { get; }

		public EmailSettingsOption(EmailNotificationType type, string description)
		{
			NotificationType = type;
			Description = description;
		}
	}
}
