/*
 * Carries the content of one invoice email send: recipients, attachments, subject, body and a
 * copy-to-self flag. Both lists start out empty.
 */
using System;
using System.Collections.Generic;
namespace VelraNia.Mobile.Domain
{
    public class InvoiceSend : IDataAccessCompare<InvoiceSend>
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        public Guid InvoiceId { get; set; } 
        public IEnumerable<string> Recipients { get; set; } = new List<string>();
        public List<Attachment> Attachments { get; set; } = new List<Attachment>();
        public string? Subject { get; set; }
        public string? Body { get; set; }
        public bool SendCopyToMyself { get; set; }

        /// <summary>
        /// Includes Id but leaves out Recipients and Attachments, so edits to those lists alone
        /// report no difference.
        /// </summary>
        public bool AreDifferent(InvoiceSend data)
        {
            return InvoiceId != data.InvoiceId ||
                   Id != data.Id ||
                   Subject != data.Subject ||
                   Body != data.Body ||
                   SendCopyToMyself != data.SendCopyToMyself;
        }
    }
}
