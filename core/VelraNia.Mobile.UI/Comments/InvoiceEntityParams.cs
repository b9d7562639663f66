/*
 * Wraps the invoice-picked callback, which the tab builder invokes only when it is non-null.
 */
using System;
using VelraNia.Mobile.UI.Invoices;

namespace VelraNia.Mobile.UI.Comments
{
	public class InvoiceEntityParams
	{
		public Action<InvoicePickerItem> InvoiceSelected { get; }
		
		public InvoiceEntityParams(Action<InvoicePickerItem> invoiceSelected)
		{
			InvoiceSelected = invoiceSelected;
		}
	}
}
