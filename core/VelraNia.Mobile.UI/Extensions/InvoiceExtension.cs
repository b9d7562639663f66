/*
 * Returns the localized label for an invoice's status. Status is looked up as an int against the
 * InvoiceStatusType values, and any unlisted status yields an empty string. A null invoice fails
 * when Status is read.
 */
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.UI.Extensions
{
    public static class InvoiceExtension
    {
        public static string GetStatusText(this Invoice invoice)
        {
            var dict = new Dictionary<int, string>
            {
                {(int)InvoiceStatusType.AwaitingPayment, LocalizedStrings.AwaitingPayment},
                {(int)InvoiceStatusType.BadDebt, LocalizedStrings.BadDebt},
                {(int)InvoiceStatusType.Canceled, LocalizedStrings.Canceled},
                {(int)InvoiceStatusType.Draft, LocalizedStrings.Draft},
                {(int)InvoiceStatusType.Paid, LocalizedStrings.Paid},
                {(int)InvoiceStatusType.PastDue, LocalizedStrings.PastDue},
            };

            return dict.GetValueOrDefault(invoice.Status, string.Empty);
        }
    }
}
