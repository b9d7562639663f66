/*
 * Models a quote whose money figures are computed on each read from its sections rather than
 * stored. Subtotal and TaxTotal sum the sections, Discount is derived from Subtotal, and Total
 * combines all three. Status and DiscountType are enum views over byte codes. AreDifferent
 * compares the scalar fields, and Reset prepares a new draft with one placeholder section and
 * empty child lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Domain
{
    public class Quote : IDataAccessCompare<Quote>
    {
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public Guid? QuoteId { get; set; }
		public int? LocalCustomerId { get; set; }
		public int? CustomerId { get; set; }
		public string QuoteDisplayId { get; set; }
		public DateTime? IssueDate { get; set; }
        /// <summary>
        /// Reads and writes go through StatusCode; an enum value outside 0–255 would lose its high
        /// bits in the default unchecked byte cast.
        /// </summary>
        [Ignore]
        public QuoteStatusType Status
        {
            get
            { return (QuoteStatusType)StatusCode; }
            set
            { StatusCode = (byte)value; }
        }
        public byte StatusCode { get; set; }
		public DateTime StatusChangeDate { get; set; }
        [Ignore]
        public QuoteDiscountType DiscountType
        {
            get
            { return (QuoteDiscountType)DiscountTypeCode; }
            set
            { DiscountTypeCode = (byte)value; }
        }
		public byte DiscountTypeCode { get; set; }
        public decimal? DiscountValue { get; set; }
		public string Message { get; set; }
		public string Footer { get; set; }
		public bool IsSynced { get; set; }
		public DateTime DateCreated { get; set; }
		public DateTime? DateUpdated { get; set; }
		public DateTime? DateDeleted { get; set; }
		public bool RecordUpdated { get; set; }

		[Ignore]
		public decimal TaxTotal
		{
			get
			{
				// When SectionList has no sections, 0 is returned so Sum is never called on a null
				// list.
				if (SectionList.IsNullOrEmpty())
				{
					return 0;
				}

				// Each section's TaxTotal is already rounded to 2 places, so this sums rounded
				// values. decimal.Round uses banker's rounding, so 0.125 becomes 0.12.
				return decimal.Round(this.SectionList.Sum(b => b.TaxTotal), 2);
			}
		}

		[Ignore]
		public decimal Subtotal
		{
			get
			{
				if (SectionList.IsNullOrEmpty())
				{
					return 0;
				}

				return decimal.Round(SectionList.Sum(b => b.Subtotal), 2);
			}
		}

		[Ignore]
		public decimal Discount {
			get
			{
                if (DiscountValue == null || DiscountType == QuoteDiscountType.None)
                {
                    return 0;
                }

                var discountTotal = 0M;

				// Any type other than None and FixedAmount treats DiscountValue as a fraction of
				// Subtotal, so 0.1 on a 200.00 subtotal gives 20.00. FixedAmount uses the value as
				// it is.
				if (this.DiscountType != QuoteDiscountType.FixedAmount)
				{
					discountTotal = (decimal)DiscountValue * this.Subtotal;
				}
				else
				{
                    discountTotal = (decimal)DiscountValue;
				}

				return decimal.Round(discountTotal, 2);
			}
		}

		[Ignore]
		public decimal Total {
			get
			{
				// Tax comes from line totals, so the discount does not lower it: subtotal 200.00,
				// discount 20.00 and tax 15.00 give 195.00.
				return decimal.Round((Subtotal - Discount) + TaxTotal, 2);
			}
		}
		[Ignore]
		public Customer Customer { get; set; }
		[Ignore]
		public List<QuoteSection> SectionList { get; set; }
		[Ignore]
		public List<QuoteRequestedChange> RequestedChangeList { get; set; }
		[Ignore]
		public List<QuoteAttachment> AttachmentList { get; set; }
		[Ignore]
		public List<QuoteEmail> EmailList { get; set; }
		[Ignore]
		public List<int> JobList { get; set; }
		[Ignore]
		public List<Guid> InvoiceList { get; set; }
	    /// <summary>
	    /// Returns true when any scalar field differs. Id, Customer and the Ignore-marked lists are
	    /// not compared, and dates pass through WithoutMilliSeconds on both sides. data must not be
	    /// null, or the first access throws.
	    /// </summary>
	    public bool AreDifferent(Quote data)
	    {
		    return QuoteId != data.QuoteId || LocalCustomerId != data.LocalCustomerId || CustomerId != data.CustomerId
		           || QuoteDisplayId != data.QuoteDisplayId || IssueDate.WithoutMilliSeconds() != data.IssueDate.WithoutMilliSeconds()
		           || Status != data.Status
		           || StatusChangeDate.WithoutMilliSeconds() != data.StatusChangeDate.WithoutMilliSeconds()
		           || DiscountType != data.DiscountType || DiscountValue != data.DiscountValue
		           || Message != data.Message || Footer != data.Footer
		           || IsSynced != data.IsSynced
		           || DateCreated.WithoutMilliSeconds() != data.DateCreated.WithoutMilliSeconds()
		           || DateUpdated.WithoutMilliSeconds() != data.DateUpdated.WithoutMilliSeconds()
		           || DateDeleted.WithoutMilliSeconds() != data.DateDeleted.WithoutMilliSeconds()
		           || RecordUpdated != data.RecordUpdated;

	    }
		public void Reset()
		{
			// QuoteId becomes Guid.Empty rather than null. Id, the customer ids and DiscountValue
			// keep their prior values.
			QuoteId = Guid.Empty;
			Status = QuoteStatusType.Draft;
			DiscountType = QuoteDiscountType.None;
			IsSynced = false;
			DateCreated = DateTime.UtcNow;

			// The single starting section comes from QuoteSection.Reset, so it is a placeholder
			// with Order 1 and an empty LineItemList.
			var section = new QuoteSection();
			section.Reset();
			SectionList = new List<QuoteSection>() { section };

			RequestedChangeList = new List<QuoteRequestedChange>();
			AttachmentList = new List<QuoteAttachment>();
			EmailList = new List<QuoteEmail>();
			JobList = new List<int>();
			InvoiceList = new List<Guid>();
		}
	}
}
