using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Invoice with its sections, attachments, emails and transactions. Sections reuse
	/// QuoteSectionModel. Jobs are linked by int id and quotes by Guid.
	/// </summary>
	public class InvoiceModel
	{
		public int? RemoteId { get; set; }

		public Guid? InvoiceId { get; set; }

		public int? CustomerId { get; set; }

		public string InvoiceDisplayId { get; set; }

		public DateTime? IssueDate { get; set; }

		public DateTime? DueDate { get; set; }

		public int? DueDateType { get; set; }

		/// <summary>
		/// Status is a plain int here, while QuoteModel types its status as QuoteStatusType.
		/// </summary>
		public int Status { get; set; }

		public DateTime StatusChangeDate { get; set; }

		/// <summary>
		/// A non-nullable byte here, unlike the nullable enum DiscountType on QuoteModel.
		/// </summary>
		public byte DiscountType { get; set; }

		public decimal? DiscountValue { get; set; }

		public string Message { get; set; }

		public string Footer { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime? DateUpdated { get; set; }

		public DateTime? DateDeleted { get; set; }

		public List<QuoteSectionModel> SectionList { get; set; }

		public List<InvoiceAttachmentModel> AttachmentList { get; set; }

		public List<InvoiceEmailModel> EmailList { get; set; }

		public List<InvoiceTransactionModel> TransactionList { get; set; }

		public List<int> JobList { get; set; }

		public List<Guid> QuoteList { get; set; }
	}
}
