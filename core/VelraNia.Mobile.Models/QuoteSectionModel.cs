using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Section used by both quotes and invoices, so both owner ids are nullable. LineItemList holds
	/// the section's items.
	/// </summary>
	public class QuoteSectionModel
	{
		public int? RemoteId { get; set; }

		public int? SectionId { get; set; }

		public Guid? QuoteId { get; set; }

		public Guid? InvoiceId { get; set; }

		public string Title { get; set; }

		public int Order { get; set; }

		public bool IsPlaceHolder { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime? DateUpdated { get; set; }

		public DateTime? DateDeleted { get; set; }

		public List<QuoteLineItemModel> LineItemList { get; set; }
	}
}
