/*
 * Wraps a quote as a searchable picker entry listed under the Quotes section title; searches match
 * against the quote's display id and message.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.Pickers;
using System;


namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public class QuotePickerItem : ISearchable<QuotePickerItem>
    {
        public Quote Quote { get; }
        public bool IsVisible { get; set; } = true;

        public QuotePickerItem(Quote quote, bool isCustomerVisible = false)
        {
            Quote = quote;
            IsCustomerVisible = isCustomerVisible;
        }

        public bool IsCustomerVisible { get; set; }

        public PickerSectionType SectionType => PickerSectionType.None;

        public string SectionTitle => LocalizedStrings.Quotes;
        public PickerType PickerType => PickerType.QuotePicker;

        public PickerDataItemType ItemType => PickerDataItemType.Quote;

        public bool IsMatch(string searchTerm)
        {
            // The two strings are joined before searching, so a term can span both; display id
            // "Q-12" with message "Roof" gives "Q-12Roof", which matches "12r" regardless of case.
            return (Quote.QuoteDisplayId + Quote.Message).Contains(searchTerm, StringComparison.OrdinalIgnoreCase);
        }
    }
}
