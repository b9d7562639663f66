/*
 * Sends a diagnostic event whenever the app is forced to clock out because a location provider was
 * disabled. The constructor subscribes to the dispatcher's messages and keeps only
 * ForceClockedOutMessage instances with that reason, so other forced clock-outs pass by
 * unreported. For each matching message it reads the enabled state of three location providers,
 * the current network connection type and, where the platform allows, the battery level. It sends
 * them as one reporting event, and any exception along the way is reported as handled.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using VelraNia.Mobile.Domain.ApplicationMessages;
using VelraNia.Mobile.Services;
using LocationManager = Android.Locations.LocationManager;

namespace VelraNia.Mobile.Droid.Handlers
{
    internal class ForcedClockOutHandler
    {
        readonly IReportingService _reportingService;
        readonly VelraNia.Mobile.Services.Native.INetworkMonitor _networkMonitor;

        public ForcedClockOutHandler(ApplicationMessageDispatcher messageDispatcher, 
            IReportingService reportingService,
            VelraNia.Mobile.Services.Native.INetworkMonitor networkMonitor)
        {
            _reportingService = reportingService;
            _networkMonitor = networkMonitor;

            messageDispatcher.OfType<ForceClockedOutMessage>()
                .Where(m => m.Reason == ForceClockedOutReason.LocationProviderDisabled)
                .Subscribe(OnForcedClockOut);
        }

        private void OnForcedClockOut(ForceClockedOutMessage message)
        {
            try
            {
                var locationManager = (LocationManager)global::Android.App.Application.Context.GetSystemService("location");

                // Each provider becomes a short code ending in E for enabled or D for disabled,
                // joined later as for example "GPS:E NET:D PAS:E".
                var locationGps = locationManager.IsProviderEnabled("gps") ? "GPS:E" : "GPS:D";
                var locationNetwork = locationManager.IsProviderEnabled("network") ? "NET:E" : "NET:D";
                var locationPassive = locationManager.IsProviderEnabled("passive") ? "PAS:E" : "PAS:D";

                var networkStatus = _networkMonitor.CurrentStatus.ConnectionType.ToString();
                // "UNK" stays as the value below API 21, because BatteryManager.GetIntProperty is
                // only available from that level.
                var batteryStatus = "UNK";

                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    var batteryManager = (BatteryManager)Application.Context.GetSystemService(Context.BatteryService);
                    // The Capacity property is the remaining battery as a percentage, so a
                    // half-full battery reports "50".
                    var batteryLevel = batteryManager.GetIntProperty((int)BatteryProperty.Capacity);
                    batteryStatus = batteryLevel.ToString();
                }

                _reportingService.Event("Forced Clock Out",
                    new Dictionary<string, string>
                    {
                        {"Location Status", locationGps + " " + locationNetwork + " " + locationPassive},
                        {"Network Status", networkStatus },
                        {"Battery", batteryStatus }
                    });
            }
            catch (Exception ex)
            {
                // Catching here keeps a failed system service lookup or reporting call from
                // propagating back into the dispatcher's message stream.
                _reportingService.HandledException(ex);
            }
        }
    }
}
