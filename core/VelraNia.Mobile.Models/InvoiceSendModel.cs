using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Content for sending an invoice: recipients, subject, body and attachments. Both ids are
	/// non-nullable here, unlike InvoiceModel.
	/// </summary>
	public class InvoiceSendModel
	{
		public int RemoteId { get; set; }

		public Guid InvoiceId { get; set; }

		public IEnumerable<string> Recipients { get; set; }

		public string Subject { get; set; }

		public string Body { get; set; }

		public bool SendCopyToMyself { get; set; }

		public List<AttachmentModel> Attachments { get; set; }
	}
}
