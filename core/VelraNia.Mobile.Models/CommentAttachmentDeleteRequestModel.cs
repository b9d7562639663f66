using System;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// The attachment is identified only by AttachmentId.
	/// </summary>
	public class CommentAttachmentDeleteRequestModel
	{
		public Guid AttachmentId { get; set; }

		public DateTime DateDeleted { get; set; }
	}
}
