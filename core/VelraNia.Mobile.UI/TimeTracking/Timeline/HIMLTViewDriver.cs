/*
 * Drives a static information screen: each appearance subscribes to back taps and sets the header
 * and body text, each disappearance drops that subscription, and a back tap pops the view.
 */
using System;
using VelraNia.Mobile.Drivers;

namespace VelraNia.Mobile.UI.TimeTracking.Timeline
{
    public class HIMLTViewDriver : ViewDriver<IHIMLTView>
    {
        private IDisposable _backTapObs;

        public HIMLTViewDriver(IHIMLTView view)
        {
            SetView(view);
        }

        protected override void OnViewAppeared(IHIMLTView view)
        {
            // Disposing any earlier subscription first keeps repeated appearances from stacking
            // handlers that would each pop the view.
            _backTapObs?.Dispose();
            _backTapObs = view.BackTapped.Subscribe(OnBackTapped);
            View.SetHeadertext(LocalizedStrings.HowIsMyLocationTracked);
            View.SetBodyText(LocalizedStrings.YourLocationIsSavedEveryTimeYouClockIn);
        }

        protected override void OnViewDisappeared(IHIMLTView view)
        {
            _backTapObs?.Dispose();
            _backTapObs = null;
        }

        private void OnBackTapped(object obj)
        {
            View.PopView();
        }
    }
}
