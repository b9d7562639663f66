/*
 * Carries the quote to be emailed into the send screen's driver.
 */
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.Quotes
{
    public class QuoteSendParam
    {
        public Quote Quote { get; set; }

        public QuoteSendParam(Quote quote)
        {
            Quote = quote;
        }
    }
}
