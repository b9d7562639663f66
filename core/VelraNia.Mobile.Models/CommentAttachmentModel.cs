using System;

namespace VelraNia.Mobile.Models
{
	public class CommentAttachmentModel
	{
		public int CommentId { get; set; }

		public int EmployeeId { get; set; }

		/// <summary>
		/// Nullable, while the attachment itself is a separate object.
		/// </summary>
		public DateTime? DateDeleted { get; set; }

		public AttachmentModel Attachment { get; set; }
	}
}
