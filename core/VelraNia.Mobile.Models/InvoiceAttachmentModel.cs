using System;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Links an attachment to an invoice. Every id is nullable and may be unset.
	/// </summary>
	public class InvoiceAttachmentModel
	{
		public int? RemoteId { get; set; }

		public Guid? InvoiceId { get; set; }

		public int? UploadingEmployeeId { get; set; }

		public DateTime? DateDeleted { get; set; }

		public AttachmentModel Attachment { get; set; }
	}
}
