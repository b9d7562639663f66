/*
 * Wraps the quote that QuoteCommunicationModel passes to its summary and requested-changes views.
 */
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public class QuoteSummaryEntityParam
    {
        public Quote Quote { get; private set; }

        public QuoteSummaryEntityParam(Quote quote)
        {
            Quote = quote;
        }
        
    }
}
