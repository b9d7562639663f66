/*
 * Tracks device connectivity and publishes it as an observable stream of NetworkStatus values. The
 * constructor reads the current state into a BehaviorSubject and registers the object for
 * connectivity-change broadcasts. Each broadcast recomputes the status and pushes it to
 * subscribers. Because the subject keeps its latest value, new subscribers get the current status
 * at once, and CurrentStatus reads that same value.
 */
using System;
using Android.App;
using Android.Content;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.Native;
using ConnectivityManager = Android.Net.ConnectivityManager;
using ConnectivityType = Android.Net.ConnectivityType;
using NetworkInfo = Android.Net.NetworkInfo;
using System.Reactive.Subjects;
using Application = Android.App.Application;

namespace VelraNia.Mobile.Droid.Services
{
    public class AndroidNetworkMonitor : BroadcastReceiver, INetworkMonitor
    {
        private BehaviorSubject<NetworkStatus> _networkSubject;

        public NetworkStatus CurrentStatus => _networkSubject.Value;

        public AndroidNetworkMonitor()
        {
            var context = Application.Context;
            // The subject is created before RegisterReceiver, so OnReceive always has a subject to
            // push to.
            _networkSubject = new BehaviorSubject<NetworkStatus>(GetStatus(context));
            context.RegisterReceiver(this, new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE"));
        }

        public override void OnReceive(Context context, Intent intent)
        {
            _networkSubject.OnNext(GetStatus(context));
        }

        /// <summary>
        /// This is an explicit interface implementation, so Subscribe can be reached only through
        /// IObservable&lt;NetworkStatus&gt;.
        /// </summary>
        IDisposable IObservable<NetworkStatus>.Subscribe(IObserver<NetworkStatus> observer)
        {
          return _networkSubject.Subscribe(observer);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _networkSubject?.Dispose();
                // Unregistering here pairs with the registration in the constructor.
                Application.Context.UnregisterReceiver(this);
            }
            base.Dispose(disposing);
        }


        private NetworkStatus GetStatus(Context context)
        {
            var connectivityManager = ((ConnectivityManager)context.GetSystemService(Context.ConnectivityService));
            NetworkInfo activeNetwork = connectivityManager.ActiveNetworkInfo;
            return GetStatus(activeNetwork);
        }

        private NetworkStatus GetStatus(NetworkInfo activeNetwork)
        {
            // A null network or one that is neither connected nor connecting reports disconnected
            // with type None.
            if ((activeNetwork == null) || (!activeNetwork.IsConnectedOrConnecting))
                return new NetworkStatus(false, NetworkStatus.Type.None);
            // IsConnectedOrConnecting is true at this point, so the connected flag is always true.
            return new NetworkStatus(activeNetwork.IsConnectedOrConnecting, GetType(activeNetwork.Type));
        }

        /// <summary>
        /// The five mobile variants map to Cellular, and Wifi, Wimax and Vpn map to WiFi. Any other
        /// type, for example Ethernet, maps to None, so a connected status can still carry type
        /// None.
        /// </summary>
        private NetworkStatus.Type GetType(ConnectivityType type)
        {
            switch (type)
            {
                case ConnectivityType.Mobile:
                case ConnectivityType.MobileDun:
                case ConnectivityType.MobileHipri:
                case ConnectivityType.MobileMms:
                case ConnectivityType.MobileSupl:
                    return NetworkStatus.Type.Cellular;
                case ConnectivityType.Wifi:
                case ConnectivityType.Wimax:
                case ConnectivityType.Vpn:
                    return NetworkStatus.Type.WiFi;
                default:
                    return NetworkStatus.Type.None;
            }
        }
    }
}
