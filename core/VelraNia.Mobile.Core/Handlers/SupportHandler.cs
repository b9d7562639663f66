/*
 * Keeps the support chat launcher's user in step with the signed-in user. On initialization, it
 * subscribes to the container's user observable and pushes every emitted user to the launcher.
 * When no support service factory is supplied, it logs that fact and does nothing else.
 */
using Autofac;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Services.Support;
using System;
using System.Reactive.Linq;
using Serilog;

namespace VelraNia.Mobile.Core.Handlers
{
    public class SupportHandler : ApplicationHandler
    {
        private readonly ILogger _logger;
        private readonly ReportingService _reporting;
        private readonly Func<ISupportService> _getSupportService;

        public SupportHandler(
            ILogger logger, 
            ReportingService reporting,
            Func<ISupportService> getSupportService = null)
        {
            _logger = logger;
            _reporting = reporting;
            _getSupportService = getSupportService;
        }

        public override void OnInitialize(IComponentContext context)
        {
            if (_getSupportService == null)
            {
                _logger.Information("Support Handler not initialized - ISupportService not provided");
                return;
            }

            var userObservable = context.Resolve<IObservable<User>>();
            // The subscription is not stored or disposed, so it lasts as long as the observable
            // keeps it.
            userObservable.Subscribe(OnUserChanged);
        }

        private void OnUserChanged(User user)
        {
            try
            {
                // The service is fetched through the factory on every user change instead of being
                // cached. Failures are reported as handled exceptions so they do not reach the
                // observable.
                _getSupportService().GetChatLauncher()
                    .SetUser(user);
            }
            catch (Exception e)
            {
                _reporting.HandledException(e);
            }
        }
    }
}
