/*
 * Contract for a screen that only receives the list of requested changes to show.
 */
using System.Collections.Generic;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public interface IQuoteRequestedChangesView: IView
    {
        void SetRequestedChanges(List<QuoteRequestedChange> requestedChangeList);
    }
}
