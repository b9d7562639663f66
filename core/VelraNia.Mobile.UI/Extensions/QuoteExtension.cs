/*
 * Returns the localized label for a quote's status by matching it against a QuoteStatusType table
 * rebuilt per call. Statuses outside the table give an empty string, and a null quote fails when
 * Status is read.
 */
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.UI.Extensions
{
    public static class QuoteExtension
    {
        public static string GetStatusText(this Quote quote)
        {
            var dict = new Dictionary<QuoteStatusType, string>
            {
                {QuoteStatusType.Draft, LocalizedStrings.Draft},
                {QuoteStatusType.Pending, LocalizedStrings.Pending},
                {QuoteStatusType.ChangesRequested, LocalizedStrings.ChangesRequested},
                {QuoteStatusType.Accepted, LocalizedStrings.Accepted},
                {QuoteStatusType.NotAccepted, LocalizedStrings.NotAccepted },
                {QuoteStatusType.Canceled, LocalizedStrings.Canceled},
            };

            return dict.GetValueOrDefault(quote.Status, string.Empty);
        }
    }
}
