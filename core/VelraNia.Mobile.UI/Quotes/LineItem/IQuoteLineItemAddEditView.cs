/*
 * Contract for editing one quote line item. Every field change is emitted as raw text. The driving
 * code reads quantity, rate and total back as text, writes computed results through the Show
 * methods, and disables fields one by one.
 */
using System;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Quotes.LineItem
{
    public interface IQuoteLineItemAddEditView : IView
    {
        public IObservable<QuoteLineItem> OnSaveTapped { get; }
        public IObservable<bool> OnCancelTapped { get; }
        public IObservable<string> OnItemChanged { get; }
        public IObservable<string> OnDescriptionChanged { get; }
        public IObservable<string> OnQuantityChanged { get; }
        public IObservable<string> OnRateChanged { get; }
        public IObservable<string> OnTotalChanged { get; }
        public IObservable<QuoteLineItem> OnRemoveTapped { get; }

        void PopView();

        void SetTitle(string title);

        void SetQuoteLineItem(QuoteLineItem quoteLineItem);

        void ShowDiscardChangesAlert(string header, string body, string cancel, string ok, Action<bool> action);

        void ShowSaveButton(bool show);

        void ShowMessage(string message);

        void ShowRemoveLineItemButton(bool show);

        /// <summary>
        /// Lets the caller ask whether any field holds input without reading each field.
        /// </summary>
        bool AtLeastOneFieldHasValue();

        void ShowQuantityResult(string quantityResult);

        void ShowRateResult(string rateResult);

        void ShowTotalResult(string totalResult);

        string GetQuantityText();

        string GetRateText();

        string GetTotalText();

        /// <summary>
        /// A single call re-enables every field, while each field has its own disable call.
        /// </summary>
        void EnableAllFields();

        void DisableItemField();

        void DisableDescriptionField();

        void DisableQuantityField();

        void DisableRateField();

        void DisableTotalField();
    }
}
