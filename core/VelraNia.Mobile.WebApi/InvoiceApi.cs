using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi
{
    public class InvoiceApi : IInvoiceApi
    {
        private const string V2_ROUTE = "api/mobile/v2/invoice";
        private readonly IWebApi _api;

        #region Constructors

        public InvoiceApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        /// <summary>
        /// lastSync is sent exactly as given, with no conversion to UTC.
        /// </summary>
        public Task<SyncPackage<InvoiceModel>> GetSyncPackageAsync(DateTime lastSync)
        {
            // The invariant format (MM/dd/yyyy HH:mm:ss) keeps the query independent of device
            // culture. It drops milliseconds and the DateTime Kind, so the server sees whole
            // seconds only. Escaping is required because the text holds slashes, a space and
            // colons.
            var sLastSync = Uri.EscapeDataString(lastSync.ToString(CultureInfo.InvariantCulture));
            return _api.GetAsync<SyncPackage<InvoiceModel>>($"{V2_ROUTE}/syncpackage?LastSync={sLastSync}");
        }

        public Task<InvoiceModel> GetInvoiceAsync(Guid invoiceId)
        {
            return _api.GetAsync<InvoiceModel>($"{V2_ROUTE}/{invoiceId}");
        }

        public Task<IEnumerable<AddedIntGuidResponseModel>> AddInvoiceAsync(IEnumerable<InvoiceModel> invoiceModelList)
        {
            return _api.PostAsync<IEnumerable<AddedIntGuidResponseModel>>($"{V2_ROUTE}/createList", invoiceModelList);
        }

        public Task<IEnumerable<InvoiceModel>> SendInvoiceEmailAsync(IEnumerable<InvoiceSendModel> invoiceSendModels)
        {
            return _api.PostAsync<IEnumerable<InvoiceModel>>($"{V2_ROUTE}/sendInvoice", invoiceSendModels);
        }

        public Task<IEnumerable<AddedIntResponseModel>> SendTransactionAsync(IEnumerable<InvoiceTransactionModel> invoiceTransactionList)
        {
            return _api.PostAsync<IEnumerable<AddedIntResponseModel>>($"{V2_ROUTE}/transaction/createList", invoiceTransactionList);
        }
    }
}
