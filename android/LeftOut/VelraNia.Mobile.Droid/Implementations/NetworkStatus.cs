/*
 * Reports whether the device has a connected network. It subscribes to an INetworkMonitor, and on
 * each change notification it re-reads the active network from ConnectivityManager and raises
 * NetworkStatusChanged with the result.
 */
using Android.Net;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.Native;
using System;

namespace VelraNia.Mobile.Droid.Implementations
{
    public class NetworkStatus : INetworkStatus
    {
        private readonly INetworkMonitor _networkMonitor;

        public NetworkStatus(INetworkMonitor networkMonitor)
        {
            _networkMonitor = networkMonitor;
            _networkMonitor.Subscribe(OnNetworkChanged);
            NetworkStatusChanged?.Invoke(this, new NetworkChangedEventArgs(GetInternetReachability()));
        }

        public event EventHandler<NetworkChangedEventArgs> NetworkStatusChanged;

        public bool GetInternetReachability()
        {
            var ctx = Android.App.Application.Context;
            var connectivityManager = (ConnectivityManager)ctx.GetSystemService(Android.Content.Context.ConnectivityService);

            // A null ActiveNetworkInfo means there is no default network. That counts as offline,
            // as does a network that exists but is not connected.
            var netInfo = connectivityManager.ActiveNetworkInfo;
            if (netInfo != null && netInfo.IsConnected)
            {
                // At this point, we're connected to the internet.
                return true;
            }

            // If we've gotten this far, it means we're not connected
            return false;
        }

        private void OnNetworkChanged(Mobile.Domain.NetworkStatus status)
        {
            // The status argument is not read; reachability is computed again from the system each
            // time.
            NetworkStatusChanged?.Invoke(this, new NetworkChangedEventArgs(GetInternetReachability()));
        }
    }
}
