/*
 * Wraps one invoice as an item for the invoice picker, supplying fixed picker, section and item
 * types and a case-insensitive text match.
 */
using System;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.Pickers;

namespace VelraNia.Mobile.UI.Invoices
{
    public class InvoicePickerItem: ISearchable<InvoicePickerItem>
    {
        public Invoice Invoice { get; }
        public bool IsVisible { get; set; } = true;

        public InvoicePickerItem(Invoice invoice, bool isCustomerVisible = false)
        {
            Invoice = invoice;
            IsCustomerVisible = isCustomerVisible;
        }

        public bool IsCustomerVisible { get; set; }

        public PickerSectionType SectionType => PickerSectionType.None;
        public string SectionTitle => LocalizedStrings.Invoices;
        public PickerType PickerType => PickerType.InvoicePicker;
        public PickerDataItemType ItemType => PickerDataItemType.Invoice;

        /// <summary>
        /// Matches when the term appears anywhere in the display id joined directly to the message,
        /// ignoring case; e.g. id "1042" with message "Roof repair" matches both "repair" and
        /// "1042".
        /// </summary>
        public bool IsMatch(string searchTerm)
        {
            return (Invoice.InvoiceDisplayId + Invoice.Message).Contains(searchTerm, StringComparison.OrdinalIgnoreCase);
        }
    }
}
