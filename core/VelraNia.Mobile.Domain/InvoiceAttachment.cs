/*
 * Links an invoice, referenced by local id and optional Guid, to an attachment Guid. The
 * Attachment property holds the loaded attachment object.
 */
using System;
using VelraNia.Mobile.Extensions;
namespace VelraNia.Mobile.Domain
{
    public class InvoiceAttachment : IDataAccessCompare<InvoiceAttachment>
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        
        public int LocalInvoiceId { get; set; }
        public Guid? InvoiceId { get; set; }
        public Guid AttachmentId { get; set; }
        public int? UploadingEmployeeId { get; set; }
        public bool IsSynced { get; set; }
        public DateTime? DateDeleted { get; set; }

        [Ignore]
        public Attachment? Attachment { get; set; }
        
        /// <summary>
        /// True when any stored field differs; Id and Attachment are not compared. DateDeleted goes
        /// through WithoutMilliSeconds, and two nulls count as equal.
        /// </summary>
        public bool AreDifferent(InvoiceAttachment data)
        {
            return LocalInvoiceId != data.LocalInvoiceId ||
                   InvoiceId != data.InvoiceId ||
                   AttachmentId != data.AttachmentId ||
                   UploadingEmployeeId != data.UploadingEmployeeId ||
                   IsSynced != data.IsSynced ||
                   DateDeleted?.WithoutMilliSeconds() != data.DateDeleted?.WithoutMilliSeconds();
        }
    }
}
