using System;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Links an attachment to a quote. Every id is nullable and may be unset.
	/// </summary>
	public class QuoteAttachmentModel
	{
		public int? RemoteId { get; set; }

		public Guid? QuoteId { get; set; }

		public int? UploadingEmployeeId { get; set; }

		public DateTime? DateDeleted { get; set; }

		public AttachmentModel Attachment { get; set; }
	}
}
