using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.Notifications;
using Serilog;

namespace VelraNia.Mobile.Droid.Services.RemoteMessaging
{
    /// <summary>
    /// Registers the device's push handle (stored by the notification registration) with the server while a user
    /// is signed in, and removes the installation when they sign out.
    /// </summary>
    public class RemoteMessaging : INotificationRegistry
    {
        private readonly IReportingService _reportingService;
        private readonly ILogger _logger;
        private readonly Func<INotificationRegistration> _getRegistration;
        private readonly INetworkStatus _networkStatus;

        public RemoteMessaging(IReportingService reportingService, ILogger logger, Func<INotificationRegistration> getRegistration, INetworkStatus networkStatus)
        {
            _reportingService = reportingService;
            _logger = logger;
            _getRegistration = getRegistration;
            _networkStatus = networkStatus;
        }

        public async Task Register()
        {
            try
            {
                // Without internet nothing is logged or reported, so a later Register call simply
                // tries again.
                if (!_networkStatus.GetInternetReachability())
                {
                    return;
                }

                var registration = _getRegistration();
                var handle = registration.GetDeviceHandle();
                // The handle comes from the notification registration; until it is stored there is
                // nothing to send to the server.
                if (string.IsNullOrEmpty(handle))
                {
                    _logger.Information("RemoteMessaging.Register - No device handle yet.");
                    return;
                }

                // A new installation is sent only when the registration reports it expired, and it
                // always carries an empty tag list.
                if (registration.IsAzureRegistrationExpired())
                {
                    var status = await registration.InstallAsync(handle, new List<string>());
                    _logger.Information("RemoteMessaging.Register - Installation {0}.", status);
                }
            }
            catch (Exception e)
            {
                // Failures are logged and reported but never rethrown, so awaiting Register or
                // Unregister always completes normally.
                _logger.Error(e, "RemoteMessaging.Register");
                _reportingService.HandledException(e, "RemoteMessaging.Register");
            }
        }

        public async Task Unregister()
        {
            try
            {
                await _getRegistration().UnInstallAsync();
            }
            catch (Exception e)
            {
                _logger.Error(e, "RemoteMessaging.Unregister");
                _reportingService.HandledException(e, "RemoteMessaging.Unregister");
            }
        }
    }
}
