/*
 * Event arguments carrying a single connected or disconnected flag, fixed when constructed.
 */
using System;

namespace VelraNia.Mobile.Interfaces
{
    public class NetworkChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; }

        public NetworkChangedEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }
    }
}
