/*
 * Shows the requested changes recorded on a quote, newest first. Any failure while building the
 * list is shown as a generic error and reported as a handled exception.
 */
using System;
using VelraNia.Mobile.Drivers;
using System.Linq;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public class QuoteRequestedChangesViewDriver : ViewDriver<IQuoteRequestedChangesView>
    {
        readonly QuoteSummaryEntityParam _quoteSummaryParam;
        readonly IReportingService _reportingService;

        public QuoteRequestedChangesViewDriver(IQuoteRequestedChangesView view, QuoteSummaryEntityParam quoteSummaryEntityParam, IReportingService reportingService)
        {
            _quoteSummaryParam = quoteSummaryEntityParam;
            _reportingService = reportingService;
            SetView(view);
        }

        protected override void OnViewReady(IQuoteRequestedChangesView view)
        {
            base.OnViewReady(view);

            try
            {
                // Sorted by DateCreated descending so the most recent request comes first; a null
                // Quote or a null list throws into the catch below.
                var quoteRequestedChanges = _quoteSummaryParam.Quote.RequestedChangeList.OrderByDescending(quote => quote.DateCreated).ToList();
                view?.SetRequestedChanges(quoteRequestedChanges);
            }
            catch (Exception e)
            {
                View.OnError(LocalizedStrings.SomethingWentWrong);
                _reportingService.HandledException(e);
            }
        }
    }
}
