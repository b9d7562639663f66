/*
 * An immutable snapshot of whether a connection exists and what kind it is.
 */
using System;
namespace VelraNia.Mobile.Domain
{
    public class NetworkStatus
    {
        public bool HasConnection { get; }
        public Type ConnectionType { get; }

        public NetworkStatus(bool hasConnection, Type type)
        {
            this.HasConnection = hasConnection;
            this.ConnectionType = type;
        }

        /// <summary>
        /// None shares value 0 with Unkown, and Mobile shares 2 with MobileData, so each pair
        /// compares equal and cannot be told apart.
        /// </summary>
        public enum Type
        {
            Unkown = 0,
            Wifi = 1,
            MobileData = 2,
            Mobile = MobileData,
            None = Unkown
        }
    }
}
