/*
 * Records one payment entry against an invoice, referenced by local id and optional Guid. Each
 * entry holds an amount, a status, a method with its label, and reference fields.
 */
using System;
using VelraNia.Mobile.Extensions;

namespace VelraNia.Mobile.Domain
{
    public class InvoiceTransaction : IDataAccessCompare<InvoiceTransaction>
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        
        public int? InvoiceTransactionId { get; set; }
        public int LocalInvoiceId { get; set; }
        public Guid? InvoiceId { get; set; } 
        public decimal Amount { get; set; }
        /// <summary>
        /// Invoice.BalanceDue subtracts Amount only when Status is 1, and Invoice.PayableBalance
        /// when Status is 0 or 1. A set DateDeleted leaves the row out of both.
        /// </summary>
        public int Status { get; set; }
        public int Method { get; set; }
        public string? MethodLabel { get; set; }
        public DateTime TransactionDate { get; set; }
        public string? ReferenceNumber { get; set; }
        public string? WePayPaymentId { get; set; }
        public bool IsSynced { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime? DateUpdated { get; set; }
        public DateTime? DateDeleted { get; set; }

        /// <summary>
        /// Compares every property except Id. Amount uses decimal equality, so 10.0 and 10.00 are
        /// equal. All dates go through WithoutMilliSeconds, and for the nullable ones two nulls
        /// count as equal.
        /// </summary>
        public bool AreDifferent(InvoiceTransaction data)
        {
            return InvoiceTransactionId != data.InvoiceTransactionId ||
                   LocalInvoiceId != data.LocalInvoiceId ||
                   InvoiceId != data.InvoiceId ||
                   Amount != data.Amount ||
                   Status != data.Status ||
                   Method != data.Method ||
                   MethodLabel != data.MethodLabel ||
                   TransactionDate.WithoutMilliSeconds() != data.TransactionDate.WithoutMilliSeconds() ||
                   ReferenceNumber != data.ReferenceNumber ||
                   WePayPaymentId != data.WePayPaymentId ||
                   IsSynced != data.IsSynced ||
                   DateCreated.WithoutMilliSeconds() != data.DateCreated.WithoutMilliSeconds() ||
                   DateUpdated?.WithoutMilliSeconds() != data.DateUpdated?.WithoutMilliSeconds() ||
                   DateDeleted?.WithoutMilliSeconds() != data.DateDeleted?.WithoutMilliSeconds();
        }
    }
}
