/*
 * Represents a line in a quote or invoice section. It holds stored Quantity, Rate and Total, plus
 * a TaxTotal computed from its tax list. AreDifferent checks the stored fields for changes, and
 * Reset prepares a new line with Order 1 and an empty tax list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Extensions;

namespace VelraNia.Mobile.Domain
{
	public class QuoteLineItem : IDataAccessCompare<QuoteLineItem>
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int? LineItemId { get; set; }
	    public int? LocalSectionId { get; set; }
		public int? SectionId { get; set; }
		public int? LocalQuoteId { get; set; }
		public Guid? QuoteId { get; set; }
	    public int? LocalInvoiceId { get; set; }
	    public Guid? InvoiceId { get; set; }
		public string Title { get; set; }
	    public string Description { get; set; }
	    public int Order { get; set; }
		public decimal? Quantity { get; set; }
		public decimal? Rate { get; set; }
		public decimal? Total { get; set; }
		public bool IsSynced { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? DateUpdated { get; set; }
        public DateTime? DateDeleted { get; set; }

        [Ignore]
        public decimal TaxTotal
        {
            get 
            {
                // TaxTotal uses Total only, not Quantity times Rate, so a line with no Total
                // carries no tax.
                if (Total == null)
                {
                    return 0;
                }

                if (TaxList.IsNullOrEmpty())
                {
                    return 0;
                }

                // Rates add before multiplying, so rates 0.05 and 0.08 on a Total of 100 give 13.
                // The result is not rounded here; QuoteSection.TaxTotal rounds the sum.
                return TaxList.Sum(b => b.Rate * (decimal)Total);
            }
        }

        [Ignore]
        public List<QuoteLineItemTax> TaxList { get; set; }
        [Ignore]
        public List<int> ClockEventList { get; set; }
	    /// <summary>
	    /// TaxList and ClockEventList are not compared; dates go through WithoutMilliSeconds.
	    /// </summary>
	    public bool AreDifferent(QuoteLineItem data)
	    {
		    if (LineItemId == data.LineItemId && LocalSectionId == data.LocalSectionId && SectionId == data.SectionId
		        && LocalQuoteId == data.LocalQuoteId && QuoteId == data.QuoteId && LocalInvoiceId == data.LocalInvoiceId
			    && InvoiceId == data.InvoiceId && Title == data.Title
		        && Description == data.Description && Order == data.Order && Quantity == data.Quantity && Rate == data.Rate
                && Total == data.Total && IsSynced == data.IsSynced
                && DateCreated.WithoutMilliSeconds() == data.DateCreated.WithoutMilliSeconds()
                && DateUpdated.WithoutMilliSeconds() == data.DateUpdated.WithoutMilliSeconds()
                && DateDeleted.WithoutMilliSeconds() == data.DateDeleted.WithoutMilliSeconds())
		    {
				return false;
		    }
		    return true;
	    }
		public void Reset()
		{
			// ClockEventList is left as it was, so it stays null on a new instance.
			Order = 1;
			IsSynced = false;
			DateCreated = DateTime.UtcNow;
			TaxList = new List<QuoteLineItemTax>();
		}
	}
}
