/*
 * Picker driver for choosing a quote, built on PickerViewDriverBase with quote-specific loading
 * and no-match messages. It adds a cancel button that pops the view, and it applies the search-bar
 * and swipe-refresh options from QuoteSearchViewParams once the data has appeared.
 */
using System;
using System.Threading.Tasks;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.UI.Pickers;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public class QuoteSearchIndexViewDriver : PickerViewDriverBase<IQuotePickerView, QuotePickerItem>
    {
        IDisposable _cancelTap;
        readonly QuoteSearchViewParams _viewParams;

        public QuoteSearchIndexViewDriver(IQuotePickerView view, QuoteSearchViewParams viewParams, IReportingService reportingService, INetworkStatus networkStatus, IPushObjectEventNotification pushObjectEventNotification) : base(view, reportingService, viewParams, networkStatus, LocalizedStrings.LoadingQuotes, LocalizedStrings.NoMatchingQuotes,pushObjectEventNotification)
        {
            _viewParams = viewParams;
        }

        protected override void OnViewAppeared(IQuotePickerView view)
        {
            // Subscribed before the base appearance logic runs and disposed on completion;
            // disposing first avoids duplicate handlers when the view appears again.
            _cancelTap?.Dispose();
            _cancelTap = view.CancelTapped.Subscribe(OnCancelTapped);
            base.OnViewAppeared(view);
        }

        protected override async Task OnViewAppearedAsync(IQuotePickerView view)
        {
            await base.OnViewAppearedAsync(view);
            // Runs after the base load so Data is filled. The embedded search bar shows only when
            // it is enabled and more than 10 quotes are listed; for example, 11 items show it and
            // 10 do not.
            view.IsEmbeddedSearchBarVisible(_viewParams.ShowEmbeddedSearchBar && Data.Count > 10);
            view.IsSwipeRefreshLayout(_viewParams.ShowSwipeRefreshLayout);
        }

        protected override void OnViewCompleted()
        {
            base.OnViewCompleted();
            _cancelTap?.Dispose();
            _cancelTap = null;
        }

        void OnCancelTapped(object sender)
        {
            View.PopView();
        }
    }
}
