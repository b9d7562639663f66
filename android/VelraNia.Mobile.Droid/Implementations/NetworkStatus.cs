/*
 * Reports whether the device has a connected active network and raises NetworkStatusChanged
 * whenever the injected monitor signals a change.
 */
using System;
using Android.Content;
using Android.Net;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.Native;
using Domain = VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Droid.Implementations
{
    public class NetworkStatus : INetworkStatus
    {
        private readonly INetworkMonitor _networkMonitor;

        public event EventHandler<NetworkChangedEventArgs> NetworkStatusChanged;

        public NetworkStatus(INetworkMonitor networkMonitor)
        {
            _networkMonitor = networkMonitor;
            _networkMonitor.Subscribe(OnNetworkChanged);

            NetworkStatusChanged?.Invoke(this, new NetworkChangedEventArgs(GetInternetReachability()));
        }

        /// <summary>
        /// Returns true only when ActiveNetworkInfo is non-null and IsConnected; a connected
        /// network without working internet still counts as reachable.
        /// </summary>
        public bool GetInternetReachability()
        {
            var cm = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
            var activeNetwork = cm.ActiveNetworkInfo;

            var result = false;

            if (activeNetwork != null && activeNetwork.IsConnected)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// The status the monitor passes in is ignored. Reachability is re-read from
        /// ConnectivityManager, so subscribers get the current state.
        /// </summary>
        private void OnNetworkChanged(Domain.NetworkStatus status)
        {
            NetworkStatusChanged?.Invoke(this, new NetworkChangedEventArgs(GetInternetReachability()));
        }
    }
}
