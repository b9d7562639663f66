/*
 * Contract for creating or editing a quote. The view emits cancel, save with a Quote, customer tap
 * and removal, line item taps, and add-line-item. It is given the quote, title, whether the
 * customer can be removed, loading, messages, a discard alert and navigation.
 */
using System;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Quotes
{
    public interface IQuoteAddEditView : IView
    {
        IObservable<bool> OnCancelTapped { get; }

        IObservable<Quote> OnSaveTapped { get; }

        IObservable<object> OnCustomerTapped { get; }

        IObservable<object> OnCustomerDeleteTapped { get; }

        IObservable<QuoteLineItem> OnLineItemTapped { get; }

        IObservable<object> OnAddLineItemTapped { get; }

        void ShowDiscardChangesAlert(string header, string body, string cancel, string ok, Action<bool> action);

        void SetQuote(Quote quote);

        void SetTitle(string title);

        void SetCanRemoveCustomer(bool showRemoveButton);

        void NavigateToView(IView view, string tag, string title);

        /// <summary>
        /// Takes whether the screen was pushed from the customer picker.
        /// </summary>
        void PopView(bool isPushedFromCustomerPicker);

        void ShowLoading(string message);

        void HideLoading();

        void ShowMessage(string message);
    }
}
