/*
 * Carries the line item shown on the add/edit screen, with a flag marking it as new that defaults
 * to false.
 */
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.Quotes.LineItem
{
    public class QuoteLineItemAddEditViewParam
    {
        public QuoteLineItem QuoteLineItem { get; set; }

        public bool BrandNew { get; set; }

        public QuoteLineItemAddEditViewParam(QuoteLineItem quoteLineItem, bool brandNew = false)
        {
            QuoteLineItem = quoteLineItem;
            BrandNew = brandNew;
        }
    }
}
