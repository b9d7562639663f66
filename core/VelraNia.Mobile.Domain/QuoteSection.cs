/*
 * Groups line items under a titled section of a quote or invoice and derives its Subtotal and
 * TaxTotal from them. Both are rounded to 2 places, and Quote then sums them again. Reset marks a
 * new section as a placeholder with Order 1 and an empty LineItemList, and AreDifferent compares
 * the stored fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Extensions;

namespace VelraNia.Mobile.Domain
{
	public class QuoteSection : IDataAccessCompare<QuoteSection>
	{
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int? SectionId { get; set; }
		public int? LocalQuoteId { get; set; }
		public Guid? QuoteId { get; set; }
	    public int? LocalInvoiceId { get; set; }
	    public Guid? InvoiceId { get; set; }
		public string Title { get; set; }
        public int Order { get; set; }
		public bool IsPlaceHolder { get; set; }
		public bool IsSynced { get; set; }
		public DateTime DateCreated { get; set; }
		public DateTime? DateUpdated { get; set; }
		public DateTime? DateDeleted { get; set; }
		[Ignore]
		public List<QuoteLineItem> LineItemList { get; set; }

        [Ignore]
        public decimal TaxTotal
        {
            get
            {
                // With no line items both totals are 0, so a freshly reset placeholder section
                // adds nothing to the quote.
                if (LineItemList.IsNullOrEmpty())
                {
                    return 0;
                }

                return decimal.Round(LineItemList.Sum(b => b.TaxTotal), 2);
            }
        }

		[Ignore]
		public decimal Subtotal
		{
			get
			{
				if (LineItemList.IsNullOrEmpty())
				{
					return 0;
				}

				// Lines with a null Total are filtered out before the cast, which would otherwise
				// throw. Totals of 10.50, null and 4.25 give 14.75.
				return decimal.Round(LineItemList.Where(b => b.Total != null).Sum(b => (decimal)b.Total), 2);
			}
		}
	    /// <summary>
	    /// LineItemList is not compared, so edits made only to lines report no change here.
	    /// </summary>
	    public bool AreDifferent(QuoteSection data)
	    {
			return !(SectionId == data.SectionId && LocalQuoteId == data.LocalQuoteId
				   && QuoteId == data.QuoteId && LocalInvoiceId == data.LocalInvoiceId && InvoiceId == data.InvoiceId
				   && Title == data.Title && Order == data.Order && IsPlaceHolder == data.IsPlaceHolder
				   && IsSynced == data.IsSynced && DateCreated.WithoutMilliSeconds() == data.DateCreated.WithoutMilliSeconds()
                   && DateUpdated.WithoutMilliSeconds() == data.DateUpdated.WithoutMilliSeconds()
                   && DateDeleted.WithoutMilliSeconds() == data.DateDeleted.WithoutMilliSeconds());
	    }
		public void Reset()
		{
            Order = 1;
			IsPlaceHolder = true;
			IsSynced = false;
			DateCreated = DateTime.UtcNow;
			LineItemList = new List<QuoteLineItem>();
		}
	}
}
