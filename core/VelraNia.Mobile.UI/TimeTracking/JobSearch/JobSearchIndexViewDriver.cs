/*
 * Drives the job search list on top of the shared picker driver. It adds a cancel action that pops
 * the view, and it sets the embedded search bar and pull-to-refresh from the job search params.
 * The cancel subscription is made on appear, before the base handler runs, and released on
 * disappear.
 */
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.TimeTracking.Models;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.TimeTracking.JobSearch
{
    public class JobSearchIndexViewDriver : PickerViewDriverBase<IJobSearchIndexView, JobPickerItem>
    {
        private IDisposable _cancelTap;
        /// <summary>
        /// Kept as JobSearchViewParams so that its search-bar and swipe-refresh flags can be read.
        /// </summary>
        private readonly JobSearchViewParams _viewParams;

        public JobSearchIndexViewDriver(IJobSearchIndexView view, IReportingService reportingService,
            JobSearchViewParams viewParams, INetworkStatus networkStatus,
            IPushObjectEventNotification pushObjectEventNotification)
            : base(view,
                  reportingService,
                  viewParams,
                  networkStatus,
                  LocalizedStrings.LoadingJobs,
                  LocalizedStrings.NoMatchingJobs,
                  pushObjectEventNotification)
        {
            _viewParams = viewParams;
        }

        protected override void OnViewAppeared(IJobSearchIndexView view)
        {
            // An earlier subscription is disposed first, so a repeated appear never leaves two
            // handlers that each pop the view.
            _cancelTap?.Dispose();
            _cancelTap = view.CancelTapped.Subscribe(OnCancelTapped);

            base.OnViewAppeared(view);
        }
        protected override async Task OnViewAppearedAsync(IJobSearchIndexView view)
        {
            await base.OnViewAppearedAsync(view);

            // Data is read after the base call completes. The bar shows only if it is enabled and
            // more than 10 items are loaded: 10 jobs keep it hidden and 11 show it.
            view?.IsEmbeddedSearchBarVisible(_viewParams.ShowEmbeddedSearchBar && Data.Count > 10);
            view?.IsSwipeRefreshLayout(_viewParams.ShowSwipeRefreshLayout);
        }

        protected override void OnViewDisappeared(IJobSearchIndexView view)
        {
            _cancelTap?.Dispose();
            _cancelTap = null;

            base.OnViewDisappeared(view);
        }

        private void OnCancelTapped(object sender)
        {
            View.PopView();
        }
    }
}
