/*
 * Drives the invoice search picker screen on top of the shared picker driver, adding a cancel
 * action and two display options from the view parameters. Each time the view appears, it disposes
 * any earlier cancel subscription before subscribing again, so a tap is not handled twice. After
 * the base appearance step, it shows the embedded search bar and the swipe-to-refresh layout as
 * configured. The cancel subscription is released when the view completes.
 */
using System;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.UI.Pickers;

namespace VelraNia.Mobile.UI.Invoices.InvoiceSearch
{
    public class InvoiceSearchIndexViewDriver: PickerViewDriverBase<IInvoicePickerView, InvoicePickerItem>
    {
        private readonly InvoiceSearchViewParams _viewParams;
        /// <summary>
        /// These static texts go to the base constructor for the loading and no-results states.
        /// </summary>
        private static string LoadingInvoices = LocalizedStrings.LoadingInvoices;
        private static string NoResultsText = LocalizedStrings.NoMatchingInvoices;
        private IDisposable _cancelTap; 

        public InvoiceSearchIndexViewDriver(IInvoicePickerView view, 
                                            InvoiceSearchViewParams paramz, 
                                            IReportingService reporting, 
                                            INetworkStatus networkStatus,
                                            IPushObjectEventNotification pushObjectEventNotification) 
            : base(view, 
                   reporting, 
                   paramz, 
                   networkStatus, 
                   LoadingInvoices,
                   NoResultsText,
                   pushObjectEventNotification)
        {
            _viewParams = paramz;
        }

        protected override void OnViewAppeared(IInvoicePickerView view)
        {
            _cancelTap?.Dispose();
            _cancelTap = view.CancelTapped.Subscribe(OnCancelTapped);
            
            base.OnViewAppeared(view);
        }

        protected override async System.Threading.Tasks.Task OnViewAppearedAsync(IInvoicePickerView view)
        {
            await base.OnViewAppearedAsync(view);
            // Runs after the awaited base step. The search bar appears only when it is enabled and
            // Data holds more than 10 items; e.g. 8 invoices hide it even when
            // ShowEmbeddedSearchBar is true.
            view.IsEmbeddedSearchBarVisible(_viewParams.ShowEmbeddedSearchBar && Data.Count > 10);
            view.IsSwipeRefreshLayout(_viewParams.ShowSwipeRefreshLayout);
        }

        protected override void OnViewCompleted()
        {
            this._cancelTap?.Dispose();
            this._cancelTap = null;

            base.OnViewCompleted();
        }

        private void OnCancelTapped(object sender)
        {
            // Cancel only pops the view; no item is selected.
            View.PopView();
        }
    }
}
