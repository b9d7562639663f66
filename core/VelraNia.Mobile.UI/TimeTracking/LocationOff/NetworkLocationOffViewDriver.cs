/*
 * Shows or hides the location-off and offline indicators according to the params, and forwards
 * indicator taps to an action the caller supplies. The tap subscription is made on appear and
 * disposed on disappear.
 */
using VelraNia.Mobile.Drivers;
using System;
using System.Reactive.Linq;

namespace VelraNia.Mobile.UI.TimeTracking.LocationOff
{
    public class NetworkLocationOffViewDriver : ViewDriver<INetworkLocationOffView>
    {
        private readonly NetworkLocationOffViewParams _networkLocationOffViewParams;
        private IDisposable _indicatorTapObs;
        public NetworkLocationOffViewDriver(NetworkLocationOffViewParams networkLocationOffViewParams, INetworkLocationOffView view)
        {
            _networkLocationOffViewParams = networkLocationOffViewParams;
            SetView(view);
        }
        protected override void OnViewAppeared(INetworkLocationOffView view)
        {
            _indicatorTapObs?.Dispose();
            _indicatorTapObs = view.LocationOffIndicatorTapped.Subscribe(OnIndicatorTapped);
            // The flags are read on every appear, so changes to the settable params take effect
            // the next time the view appears.
            View.ShowLocationOffView(_networkLocationOffViewParams.ShowLocationOffView);
            View.ShowOfflineView(_networkLocationOffViewParams.ShowOfflineView);
        }
        protected override void OnViewDisappeared(INetworkLocationOffView view)
        {
            _indicatorTapObs?.Dispose();
            _indicatorTapObs = null;
        }
        private void OnIndicatorTapped(object sender)
        {
            // When no action is set, a tap does nothing.
            _networkLocationOffViewParams.TapLocationOffAction?.Invoke();
        }
    }

    /// <summary>
    /// Every member is settable, so the caller can change the flags or the action between
    /// appearances.
    /// </summary>
    public class NetworkLocationOffViewParams
    {
        public Action TapLocationOffAction { get; set; }
        public bool ShowLocationOffView { get; set; }
        public bool ShowOfflineView { get; set; }
    }
}
