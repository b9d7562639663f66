/*
 * Describes one quote email: its recipients, attachments, subject, body and a copy-to-self flag.
 * Recipients and Attachments start as empty lists, so they are non-null unless a caller assigns
 * null.
 */
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	public class QuoteSendModel
	{
		public Guid QuoteId { get; set; }

		public int RemoteId { get; set; }

		public IEnumerable<string> Recipients { get; set; } = new List<string>();

		public List<AttachmentModel> Attachments { get; set; } = new List<AttachmentModel>();

		public string Subject { get; set; }

		public string Body { get; set; }

		public bool SendCopyToMyself { get; set; }
	}
}
