using System;

namespace VelraNia.Mobile.Interfaces
{
    public interface INetworkStatus
    {
        /// <summary>
        /// Raised on changes; GetInternetReachability gives the current state.
        /// </summary>
        event EventHandler<NetworkChangedEventArgs> NetworkStatusChanged;

        bool GetInternetReachability();
    }
}
