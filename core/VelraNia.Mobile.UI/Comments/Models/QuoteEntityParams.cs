/*
 * Wraps the quote-picked callback, which the tab builder calls null-conditionally, so it may be
 * null.
 */
using System;
using VelraNia.Mobile.UI.TimeTracking.Quotes;

namespace VelraNia.Mobile.UI.Comments.Models
{
	public class QuoteEntityParams
	{
		public Action<QuotePickerItem> QuoteSelected { get; }
		
		public QuoteEntityParams(Action<QuotePickerItem> quoteSelected)
		{
			QuoteSelected = quoteSelected;
		}
	}
}
