/*
 * Declares the invoice operations: lookups by local id, server Guid, customer or job; saving;
 * syncing new invoices; emailing; and sending. Through IPushObjectSyncChanged it takes a server
 * Guid for push refreshes and a local int id for reloads.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.Synchronization;

namespace VelraNia.Mobile.Core
{
    public interface IInvoiceService : IPushObjectSyncChanged<Guid, int, Invoice>
    {
        Invoice GetInvoice(int invoiceId);
        
        Invoice GetInvoiceByServerGuid(Guid invoiceGuid);

        IEnumerable<Invoice> GetInvoices();

        IEnumerable<Invoice> GetInvoicesByCustomerId(int customerId);

        IEnumerable<Invoice> GetInvoicesByJobId(int jobId);

        bool IsJobCustomerAssociatedToInvoice(int? jobId, int localCustomerId);
        
        Task<bool> SaveInvoiceAsync(Invoice invoice);

        Task<bool> SyncNewInvoicesAsync();

        Task<bool> SendInvoiceEmailAsync(InvoiceSend invoiceSend);

        Task<bool> SendInvoicesAsync();
    }
}
