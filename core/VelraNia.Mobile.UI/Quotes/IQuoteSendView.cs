/*
 * Contract for sending a quote by email. On send the view emits a tuple of QuoteSend and a
 * recipients string, and it emits a cancel flag. It is filled with subject, body and recipients
 * text, plus loading, messages and a discard alert.
 */
using System;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Quotes
{
    public interface IQuoteSendView : IView
    {
        /// <summary>
        /// Recipients arrive as one string, matching the single string passed to
        /// SetEmailRecipients.
        /// </summary>
        public IObservable<(QuoteSend quoteSend, string recipients)> SendQuoteTapped { get; }

        public IObservable<bool> CancelTapped { get; }

        void PopView();

        void ShowDiscardChangesAlert(string header, string body, string cancel, 
            string ok, Action<bool> action);

        void ShowLoading(string loadingText);

        void HideLoading();

        void ShowMessage(string message);

        void SetSubject(string subject);

        void SetEmailMessasgeBody(string messageBody);

        void SetEmailRecipients(string recipientList);
    }
}
