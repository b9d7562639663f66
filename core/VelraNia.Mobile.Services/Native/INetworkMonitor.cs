/*
 * Publishes network status changes to observers while also exposing the latest status for polling.
 */
using VelraNia.Mobile.Domain;
using System;

namespace VelraNia.Mobile.Services.Native
{
    public interface INetworkMonitor : IObservable<NetworkStatus>
    {
        NetworkStatus CurrentStatus { get; }
    }
}
