/*
 * Maps quote operations onto routes under api/mobile/v2/quote and passes each call to the injected
 * IWebApi, returning its task unchanged. Reads use GetAsync<T>. Batch writes post the whole list
 * as the body through PostAsync<T> and get back ids or added-item responses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi.Quote
{
	public class QuoteApi : IQuoteApi
	{
		/// <summary>
		/// Only GetQuoteAsync uses this constant; the other methods spell the prefix out literally,
		/// so editing it moves only that route.
		/// </summary>
		private const string V2_ROUTE = "api/mobile/v2/quote";
        private readonly IWebApi _api;

        public QuoteApi(IWebApi api)
        {
            _api = api;
        }

        public Task<QuoteModel> GetQuoteAsync(Guid quoteId)
        {
            // The Guid is formatted in its default hyphenated 36-character form as the last path
            // segment.
            return _api.GetAsync<QuoteModel>($"{V2_ROUTE}/{quoteId}");
        }

        public Task<SyncPackage<QuoteModel>> GetSyncPackageAsync(DateTime lastSync)
        {
            // The invariant culture writes month/day/year with 24-hour time whatever the device
            // culture is, and no time-zone offset is included. EscapeDataString then
            // percent-encodes the slashes, colons and space so the text fits in the query value.
            var lastSyncString = Uri.EscapeDataString(lastSync.ToString(CultureInfo.InvariantCulture));
            return _api.GetAsync<SyncPackage<QuoteModel>>($"api/mobile/v2/quote/syncpackage?LastSync={lastSyncString}");
        }

        public Task<IEnumerable<AddedIntGuidResponseModel>> AddQuotesAsync(IEnumerable<QuoteModel> quoteModelList)
        {
            return _api.PostAsync<IEnumerable<AddedIntGuidResponseModel>>("api/mobile/v2/quote/createList", quoteModelList);
        }

        public Task<IEnumerable<AddedIntResponseModel>> AddRequestedChangesAsync(IEnumerable<QuoteRequestedChangeModel> quoteRequestedChangeModelList)
        {
            return _api.PostAsync<IEnumerable<AddedIntResponseModel>>("api/mobile/v2/quote/requestedChangeList", quoteRequestedChangeModelList);
        }

        public Task<IEnumerable<int>> AddStatusHistory(IEnumerable<QuoteStatusHistoryModel> quoteStatusHistoryModelList)
        {
            return _api.PostAsync<IEnumerable<int>>("api/mobile/v2/quote/statusHistory/createList", quoteStatusHistoryModelList);
        }

        public Task<IEnumerable<int>> SendQuoteEmail(IEnumerable<QuoteSendModel> quoteSendModelList)
        {
            return _api.PostAsync<IEnumerable<int>>("api/mobile/v2/quote/sendQuote", quoteSendModelList);
        }

        public Task<QuoteSettingsModel> GetQuoteSettingsAsync()
        {
            return _api.GetAsync<QuoteSettingsModel>($"api/mobile/v2/quote/QuoteSettings");
        }
	}
}
