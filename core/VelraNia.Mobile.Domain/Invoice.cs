/*
 * Models an invoice record and derives its money figures from the lists attached to it. Subtotal
 * and TaxTotal sum SectionList, Discount builds on Subtotal, and Total combines the three.
 * BalanceDue and PayableBalance then subtract matching TransactionList amounts from Total. These
 * figures are recomputed on every read, so SectionList and TransactionList must be filled first; a
 * null or empty list counts as zero. AreDifferent compares the stored fields with another
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelraNia.Mobile.Extensions;
namespace VelraNia.Mobile.Domain
{
    public class Invoice : IDataAccessCompare<Invoice>
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        
        public Guid? InvoiceId { get; set; }
        public int? LocalCustomerId { get; set; }
        public int? CustomerId { get; set; }
        public string? InvoiceDisplayId { get; set; }
        public DateTime? IssueDate { get; set; }
        public DateTime? DueDate { get; set; }
        public int? DueDateType { get; set; }
        public int Status { get; set; }
        public DateTime StatusChangeDate { get; set; }

        /// <summary>
        /// Single backing store behind both DiscountType and DiscountTypeCode, so writing through
        /// either property changes what both return.
        /// </summary>
        private byte _discountTypeCode;

        [Ignore]
        public byte DiscountType
        {
            get => DiscountTypeCode;
            set => DiscountTypeCode = value;
        }
        public byte DiscountTypeCode
        {
            get => _discountTypeCode;
            set => _discountTypeCode = value;
        }
        public decimal? DiscountValue { get; set; }
        public string? Message { get; set; }
        public string? Footer { get; set; }
        public bool IsSynced { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? DateUpdated { get; set; }
        public DateTime? DateDeleted { get; set; }
        public bool RecordUpdated { get; set; }

        [Ignore]
        public Customer? Customer { get; set; }
        [Ignore]
        public List<QuoteSection>? SectionList { get; set; }
        [Ignore]
        public List<InvoiceAttachment>? AttachmentList { get; set; }
        [Ignore]
        public List<InvoiceEmail>? EmailList { get; set; }
        [Ignore]
        public List<int>? JobList { get; set; }
        [Ignore]
        public List<int>? QuoteIdList { get; set; }
        [Ignore]
        public List<Guid>? QuoteGuidList { get; set; }
        [Ignore]
        public List<InvoiceTransaction>? TransactionList { get; set; }
        
        /// <summary>
        /// Sums each section's TaxTotal and rounds to 2 places with Decimal.Round's default
        /// round-half-to-even rule, so 0.125 becomes 0.12.
        /// </summary>
        [Ignore]
        public decimal TaxTotal {
            get
            {
                if (SectionList != null && !SectionList.IsNullOrEmpty())
                {
                    return Decimal.Round(SectionList!.Sum(b => b.TaxTotal), 2);
                }
                return decimal.Zero;
            }
        }
        
        [Ignore]
        public decimal Subtotal {
            get
            {
                if (SectionList != null && !SectionList.IsNullOrEmpty())
                {
                    return Decimal.Round(SectionList!.Sum(b => b.Subtotal), 2);
                }
                return decimal.Zero;
            }
        }
        
        [Ignore]
        public decimal Discount {
            get
            {
                if (DiscountValue is null || DiscountType == 0)
                    return decimal.Zero;
                
                // DiscountType 2 takes DiscountValue as an amount; any other non-zero type
                // multiplies it by Subtotal, so 0.1 on a Subtotal of 200.00 gives 20.00.
                if (DiscountType != 2) {
                    return Decimal.Round(DiscountValue.Value * Subtotal, 2);
                }
                
                return Decimal.Round(DiscountValue.Value, 2);
            }
        }
        
        /// <summary>
        /// Already rounded parts are combined and rounded again: Subtotal 200.00, Discount 20.00
        /// and TaxTotal 15.00 give 195.00.
        /// </summary>
        [Ignore]
        public decimal Total {
            get => Decimal.Round(Subtotal - Discount + TaxTotal, 2);
        }

        /// <summary>
        /// Subtracts only transactions with Status 1 and no DateDeleted. With Total 100, a Status 1
        /// payment of 30 and a Status 0 payment of 20, the result is 70.
        /// </summary>
        public decimal BalanceDue => TransactionList != null && !TransactionList.IsNullOrEmpty() ? 
            Total - TransactionList.Where(b => b.Status == 1 && !b.DateDeleted.HasValue).Sum(b => b.Amount) : 
            Total;
        /// <summary>
        /// Same as BalanceDue but also subtracts Status 0 transactions, so the example above gives
        /// 50.
        /// </summary>
        public decimal PayableBalance => TransactionList != null && !TransactionList.IsNullOrEmpty() ? 
            Total - TransactionList.Where(b => (b.Status == 1 || 
                                                b.Status == 0) &&
                                                !b.DateDeleted.HasValue).Sum(b => b.Amount) : 
            Total;

        /// <summary>
        /// True when any compared field differs; Id, DueDateType, RecordUpdated and the
        /// Ignore-marked members are left out. Dates pass through WithoutMilliSeconds on both
        /// sides, and for nullable dates two nulls compare equal while null against a value
        /// differs.
        /// </summary>
        public bool AreDifferent(Invoice data)
        {
            return InvoiceId != data.InvoiceId ||
                   LocalCustomerId != data.LocalCustomerId ||
                   CustomerId != data.CustomerId ||
                   InvoiceDisplayId != data.InvoiceDisplayId ||
                   IssueDate?.WithoutMilliSeconds() != data.IssueDate?.WithoutMilliSeconds() ||
                   DueDate?.WithoutMilliSeconds() != data.DueDate?.WithoutMilliSeconds() ||
                   Status != data.Status ||
                   StatusChangeDate.WithoutMilliSeconds() != data.StatusChangeDate.WithoutMilliSeconds() ||
                   DiscountType != data.DiscountType ||
                   DiscountValue != data.DiscountValue ||
                   Message != data.Message ||
                   Footer != data.Footer ||
                   IsSynced != data.IsSynced ||
                   DateCreated.WithoutMilliSeconds() != data.DateCreated.WithoutMilliSeconds() ||
                   DateUpdated?.WithoutMilliSeconds() != data.DateUpdated?.WithoutMilliSeconds() ||
                   DateDeleted?.WithoutMilliSeconds() != data.DateDeleted?.WithoutMilliSeconds();
        }
    }
}
