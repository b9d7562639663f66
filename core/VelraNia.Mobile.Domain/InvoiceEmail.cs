/*
 * Stores one email address attached to an invoice, referenced by local id and optional Guid.
 */
using System;
namespace VelraNia.Mobile.Domain
{
    public class InvoiceEmail : IDataAccessCompare<InvoiceEmail>
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        
        public int? InvoiceEmailId { get; set; }
        public int LocalInvoiceId { get; set; }
        public Guid? InvoiceId { get; set; } 
        public string? Email { get; set; }
        public bool IsSynced { get; set; }

        /// <summary>
        /// Compares every property except Id. String comparison is ordinal, so addresses that
        /// differ only in letter case count as different.
        /// </summary>
        public bool AreDifferent(InvoiceEmail data)
        {
            return InvoiceEmailId != data.InvoiceEmailId ||
                   LocalInvoiceId != data.LocalInvoiceId ||
                   InvoiceId != data.InvoiceId ||
                   Email != data.Email ||
                   IsSynced != data.IsSynced;
        }
    }
}
