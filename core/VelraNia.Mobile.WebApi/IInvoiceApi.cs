using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    /// <summary>
    /// The two send calls return different shapes: email sends return InvoiceModel items, and
    /// QuickBooks transactions return AddedIntResponseModel items.
    /// </summary>
    public interface IInvoiceApi
    {
        /// <summary>
        /// Retrieves a syncPackage of all invoices in your company that have changes since the lastSyncDate
        /// </summary>
        /// <param name="lastSync">The time of the last successful sync</param>
        /// <returns>An IEnumerable of Invoice including items and additional cost models that have changed.</returns>
        Task<SyncPackage<InvoiceModel>> GetSyncPackageAsync(DateTime lastSync);

        /// <summary>
        /// Invoices are keyed by Guid, like quotes.
        /// </summary>
        Task<InvoiceModel> GetInvoiceAsync(Guid invoiceId);

        /// <summary>
        /// Takes a batch of invoices. Each result carries both an int and a Guid, the same shape
        /// quote adds return.
        /// </summary>
        Task<IEnumerable<AddedIntGuidResponseModel>> AddInvoiceAsync(IEnumerable<InvoiceModel> invoiceModelList);

        /// <summary>
        /// Sends the list of invoices via email
        /// </summary>
        /// <param name="invoiceSendModels">List of invoices to send email id</param>
        /// <returns>List of invoices model</returns>
        Task<IEnumerable<InvoiceModel>> SendInvoiceEmailAsync(IEnumerable<InvoiceSendModel> invoiceSendModels);

        /// <summary>
        /// Sends a transaction to quickBooks for invoices
        /// </summary>
        /// <param name="invoiceTransactionList">The invoices to send to QuickBooks</param>
        /// <returns>IntResponseModel</returns>
        Task<IEnumerable<AddedIntResponseModel>> SendTransactionAsync(IEnumerable<InvoiceTransactionModel> invoiceTransactionList);
    }
}
