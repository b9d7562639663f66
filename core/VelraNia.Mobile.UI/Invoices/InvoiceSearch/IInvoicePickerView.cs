/*
 * Invoice picker built on the generic picker and ICommunicationChildView. It adds a cancel stream
 * and toggles for the embedded search bar and the swipe-to-refresh layout.
 */
using System;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Invoices.InvoiceSearch
{
    public interface IInvoicePickerView : IPickerViewGeneric<InvoicePickerItem>, IView, ICommunicationChildView
    {
        public IObservable<object> CancelTapped { get; }

        void IsEmbeddedSearchBarVisible(bool isEmbeddedSearchBarVisible);

        /// <summary>
        /// Defaults to true when called without an argument.
        /// </summary>
        void IsSwipeRefreshLayout(bool isSwipeRefreshLayout = true);
    }
}
