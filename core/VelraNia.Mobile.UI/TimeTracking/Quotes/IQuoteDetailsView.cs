/*
 * Contract for a quote details screen. It emits taps for the PDF, the options menu and a chosen
 * QuoteDetailsOptions value, and it takes the quote, loading state, messages, the PDF URI and the
 * option list through methods.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.Quotes;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public interface IQuoteDetailsView : IView
    {

        IObservable<Object> OnViewPdfTapped { get; }

        IObservable<Object> OnOptionsTapped { get; }

        IObservable<QuoteDetailsOptions> OnOptionsValueTapped { get; }

        void SetQuoteDetails(Quote quote);

        void PopView();

        /// <summary>
        /// An interface default applies only to calls made through the interface type.
        /// </summary>
        void ShowLoading(string message = null);

        void HideLoading();

        void ShowMessage(string message);

        void DisplayPDF(string uri);

        bool ShowQuoteOptions(int quoteID, List<QuoteDetailsOptions> options);

        void NavigateToView(IView view, string tag, string title);

        void ShowOptionButton(bool show);

        void ShowAlert(string header, string body);
    }
}
