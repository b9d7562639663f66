/*
 * Contract for editing a quote's requested changes. It streams save, cancel and text edits, and
 * ShowDiscardChangesAlert hands the user's answer back through its Action<bool> callback.
 */
using System;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public interface IQuoteRequestedChangesEditView : IView
    {
        IObservable<string> OnSaveTapped { get; }

        IObservable<bool> OnCancelTapped { get; }

        IObservable<string?> OnChangesRequestedChanged { get; }

        void PopView();

        void ShowDiscardChangesAlert(string header, string body, string cancel, string ok, Action<bool> action);

        void ShowSaveButton(bool show);
    }
}
