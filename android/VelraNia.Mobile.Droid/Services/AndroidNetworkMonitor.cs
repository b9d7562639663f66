namespace VelraNia.Mobile.Droid.Services
{
    using System;
    using System.Reactive;
    using System.Reactive.Subjects;
    using Android.App;
    using Android.Content;
    using Android.Net;
    using Android.OS;
    using VelraNia.Mobile.Domain;
    using VelraNia.Mobile.Services.Native;

    /// <summary>
    /// BehaviorSubject gives each new subscriber the current status at once, then later changes.
    /// </summary>
    public class AndroidNetworkMonitor : BroadcastReceiver, INetworkMonitor
    {
        private readonly BehaviorSubject<NetworkStatus> _networkSubject;

        public NetworkStatus CurrentStatus => _networkSubject.Value;

        public AndroidNetworkMonitor()
        {
            // Seeded at construction, so CurrentStatus has a value before any broadcast arrives.
            this._networkSubject = new BehaviorSubject<NetworkStatus>(this.GetStatus(Application.Context));
            // Registered on the application context and removed again in Dispose.
            Application.Context.RegisterReceiver(this, new IntentFilter(ConnectivityManager.ConnectivityAction));
        }

        public override void OnReceive(Context context, Intent intent)
        {
            _networkSubject.OnNext(this.GetStatus(context));
        }

        IDisposable IObservable<NetworkStatus>.Subscribe(IObserver<NetworkStatus> observer)
        {
            return _networkSubject.Subscribe(observer);
        }

        private NetworkStatus GetStatus(Context context)
        {
            var connManager = (ConnectivityManager)context.GetSystemService(Service.ConnectivityService);
            var activeNetwork = connManager.ActiveNetworkInfo;
            return this.GetStatus(activeNetwork);
        }

        private NetworkStatus GetStatus(NetworkInfo activeNetwork)
        {
            // A connection that is still being set up counts as connected.
            if (activeNetwork == null || !activeNetwork.IsConnectedOrConnecting)
            {
                return new NetworkStatus(false, NetworkStatus.Type.None);
            }

            return new NetworkStatus(
                activeNetwork.IsConnectedOrConnecting,
                this.GetType(activeNetwork.Type));
        }

        /// <summary>
        /// VPN and WiMAX are reported as Wifi. Any unlisted type is reported as None.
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
                    return NetworkStatus.Type.Mobile;
                case ConnectivityType.Wifi:
                case ConnectivityType.Wimax:
                case ConnectivityType.Vpn:
                    return NetworkStatus.Type.Wifi;
                default:
                    return NetworkStatus.Type.None;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._networkSubject?.Dispose();
                Application.Context.UnregisterReceiver(this);
            }

            base.Dispose(disposing);
        }
    }
}
