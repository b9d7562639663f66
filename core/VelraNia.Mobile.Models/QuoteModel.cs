using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Quote with sections, requested changes, attachments and emails. Jobs are linked by int id
	/// and invoices by Guid. DiscountType is nullable, so a quote may carry no discount kind.
	/// </summary>
	public class QuoteModel
	{
		public int? RemoteId { get; set; }

		public Guid? QuoteId { get; set; }

		public int? CustomerId { get; set; }

		public string QuoteDisplayId { get; set; }

		public DateTime? IssueDate { get; set; }

		public QuoteStatusType Status { get; set; }

		public DateTime StatusChangeDate { get; set; }

		public QuoteDiscountType? DiscountType { get; set; }

		public decimal? DiscountValue { get; set; }

		public string Message { get; set; }

		public string Footer { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime? DateUpdated { get; set; }

		public DateTime? DateDeleted { get; set; }

		public List<QuoteSectionModel> SectionList { get; set; }

		public List<QuoteRequestedChangeModel> RequestedChangeList { get; set; }

		public List<QuoteAttachmentModel> AttachmentList { get; set; }

		public List<QuoteEmailModel> EmailList { get; set; }

		public List<int> JobList { get; set; }

		public List<Guid> InvoiceList { get; set; }
	}
}
