/*
 * Status indicator for the location-off and offline states, each toggled separately, which emits
 * taps on the location indicator.
 */
using VelraNia.Mobile.Views;
using System;

namespace VelraNia.Mobile.UI.TimeTracking.LocationOff
{
    public interface INetworkLocationOffView : IView
    {
        public IObservable<object> LocationOffIndicatorTapped { get; }

        void ShowLocationOffView(bool isShowLocationView);

        void ShowOfflineView(bool isShowOfflineView);
    }
}
