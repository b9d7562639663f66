/*
 * Declares the asynchronous quote operations. They cover a sync package from a last-sync time,
 * lookup of one quote by Guid, batch additions of quotes, requested changes and status history,
 * batch sending of quote emails, and reading quote settings. Quote additions return
 * AddedIntGuidResponseModel items, requested changes return AddedIntResponseModel items, and the
 * status-history and email batches return integers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;
using Newtonsoft.Json.Linq;

namespace VelraNia.Mobile.WebApi
{
    public interface IQuoteApi
    {
        Task<SyncPackage<QuoteModel>> GetSyncPackageAsync(DateTime lastSync);

        Task<QuoteModel> GetQuoteAsync(Guid quoteId);

        Task<IEnumerable<AddedIntGuidResponseModel>> AddQuotesAsync(IEnumerable<QuoteModel> quoteModelList);

        Task<IEnumerable<AddedIntResponseModel>> AddRequestedChangesAsync(
            IEnumerable<QuoteRequestedChangeModel> quoteRequestedChangeModelList);

        Task<IEnumerable<int>> AddStatusHistory(
            IEnumerable<QuoteStatusHistoryModel> quoteStatusHistoryModelList);

        Task<IEnumerable<int>> SendQuoteEmail(
            IEnumerable<QuoteSendModel> quoteSendModelList);

        Task<QuoteSettingsModel> GetQuoteSettingsAsync();
    }
}
