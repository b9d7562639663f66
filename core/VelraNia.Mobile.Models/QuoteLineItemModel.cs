using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Line item belonging to either a quote or an invoice, so both owner ids are nullable.
	/// Quantity, Rate and Total are nullable decimals, and Total is stored rather than computed
	/// here.
	/// </summary>
	public class QuoteLineItemModel
	{
		public int? RemoteId { get; set; }

		public int? LineItemId { get; set; }

		public Guid? QuoteId { get; set; }

		public Guid? InvoiceId { get; set; }

		public string Title { get; set; }

		public string Description { get; set; }

		public int Order { get; set; }

		public decimal? Quantity { get; set; }

		public decimal? Rate { get; set; }

		public decimal? Total { get; set; }

		public DateTime DateCreated { get; set; }

		public DateTime? DateUpdated { get; set; }

		public DateTime? DateDeleted { get; set; }

		public List<QuoteLineItemTaxModel> TaxList { get; set; }

		public List<int> ClockEventList { get; set; }
	}
}
