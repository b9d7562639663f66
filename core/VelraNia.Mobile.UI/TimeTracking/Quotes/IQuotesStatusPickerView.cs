/*
 * Contract for picking a quote status. The choices arrive as a read-only collection, and a pick or
 * a cancel comes back as a stream. The view can push the requested-changes editor, show a message
 * or a loading state, and pop itself.
 */
using System;
using System.Collections.ObjectModel;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public interface IQuotesStatusPickerView : IView
    {
        IObservable<object> CancelTapped { get; }

        IObservable<QuoteStatusType> QuoteStatusSelected { get; }

        void SetQuoteStatusList(ReadOnlyCollection<QuoteStatusType> quoteStatusTypeList);

        void NavigateToView(IQuoteRequestedChangesEditView quoteChangesRequestedView, string tag, string title);

        void ShowMessage(string requestedChangesSuccessfully);

        void PopView();

        void ShowLoading(string message);

        void HideLoading();
    }
}
