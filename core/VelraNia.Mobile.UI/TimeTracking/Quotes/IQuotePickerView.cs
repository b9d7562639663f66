/*
 * Extends the generic quote picker contract with a cancel stream and two switches, one for an
 * embedded search bar and one for swipe-to-refresh.
 */
using System;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public interface IQuotePickerView : IPickerViewGeneric<QuotePickerItem>, IView, ICommunicationChildView
    {
        IObservable<object> CancelTapped { get; }

        void IsEmbeddedSearchBarVisible(bool isEmbeddedSearchBarVisible);

        void IsSwipeRefreshLayout(bool isSwipeRefreshLayout = true);
    }
}
