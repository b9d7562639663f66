/*
 * Holds the quote whose status is being picked and the async callback that receives the changed
 * quote.
 */
using VelraNia.Mobile.Domain;
using System;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public class QuoteStatusPickerParam
    {
        public Quote Quote { get; set; }

        public Func<Quote, System.Threading.Tasks.Task> QuoteStatusChanged { get; private set; }

        public QuoteStatusPickerParam(Func<Quote, System.Threading.Tasks.Task> statusChangedQuote, Quote quote)
        {
            Quote = quote;
            QuoteStatusChanged = statusChangedQuote;
        }
    }
}
