/*
 * Declares the quote calls a sync layer can make: pull quotes by a last sync time, fetch one by
 * Guid, and push new quotes, requested changes, status history and emails in batches.
 */
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.Quote
{
    public interface IQuoteApi
    {
        Task<SyncPackage<QuoteModel>> GetSyncPackageAsync(DateTime lastSync);

        /// <summary>
        /// Quotes are looked up by Guid here, while the status history and email calls return int
        /// results.
        /// </summary>
        Task<QuoteModel> GetQuoteAsync(Guid quoteId);

        Task<IEnumerable<AddedIntGuidResponseModel>> AddQuotesAsync(IEnumerable<QuoteModel> quoteModelList);

        Task<IEnumerable<AddedIntResponseModel>> AddRequestedChangesAsync(IEnumerable<QuoteRequestedChangeModel> quoteRequestedChangeModelList);

        Task<IEnumerable<int>> AddStatusHistory(IEnumerable<QuoteStatusHistoryModel> quoteStatusHistoryModelList);

        Task<IEnumerable<int>> SendQuoteEmail(IEnumerable<QuoteSendModel> quoteSendModelList);

        Task<QuoteSettingsModel> GetQuoteSettingsAsync();
    }
}
