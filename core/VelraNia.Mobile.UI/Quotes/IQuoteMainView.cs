/*
 * Quote list screen contract: it emits quote taps as ints and add requests, and its setters and
 * navigation method each return a bool.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Views;
using System;
using System.Collections.Generic;

namespace VelraNia.Mobile.UI.Quotes
{
    public interface IQuoteMainView : IView
    {
        IObservable<int> OnQuoteTapped { get; }

        IObservable<object> OnAddQuoteTapped { get; }

        bool SetQuotes(IEnumerable<Quote> quoteList);

        bool SetAddQuotes(bool canAddQuote);

        bool NavigateToView(IView view, string tag, string title);
    }
}
