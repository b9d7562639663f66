/*
 * Writes app activity to the Serilog logger by subscribing, at initialization, to four sources
 * resolved from the container: sync queue changes, current user changes, dispatched application
 * messages and network status changes. Each callback ignores null input and writes one entry.
 * Dispatched messages are logged at Debug level and the rest at Information. The `{@...}`
 * placeholders make Serilog destructure the attached object into structured properties.
 */
using System;
using System.Linq;
using Autofac;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.ApplicationMessages;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.WebApi;
using Serilog;

namespace VelraNia.Mobile.Core.Handlers
{
    public class LoggingHandler : ApplicationHandler
    {
        private readonly ILogger _logger;
        public LoggingHandler(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Services are resolved here from the container rather than injected. The subscription
        /// results are not stored, so the callbacks stay attached for as long as each source keeps
        /// them.
        /// </summary>
        public override void OnInitialize(IComponentContext context)
        {
            var syncService = context.Resolve<ISynchronizer>();
            var employeeService = context.Resolve<IEmployeeService>();
            var appMessageDispatcher = context.Resolve<ApplicationMessageDispatcher>();
            var networkMonitor = context.Resolve<INetworkMonitor>();

            syncService.SyncQueueEvent.Subscribe(OnSyncQueueChanged);
            employeeService.CurrentUser.Subscribe(OnEmployeeChanged);
            appMessageDispatcher.Subscribe(OnMessageDispatched);
            networkMonitor.Subscribe(OnNetworkStatusChanged);
        }

        private void OnSyncQueueChanged(SyncQueueEventPackage evt)
        {
            if (evt == null) return;

            // An event with no clock events is logged as a cleared queue and goes no further.
            if (evt.ClockEvents.IsNullOrEmpty())
            {
                _logger.Information("SyncQueue Clear");
                return;
            }


            // Only the two identifiers of each clock event are kept for the destructured property.
            // For example, two queued events log "SyncQueue - 2 items." with two id pairs.
            var cevents = evt.ClockEvents.Select(ce => new { ce.LocalId, ce.ClockEventId });
            _logger.Information("SyncQueue - " + evt.ClockEvents.Count() + " items. {@ClockEvents}", cevents);
        }

        private void OnEmployeeChanged(Employee employee)
        {
            if (employee == null) return;
            // The company and employee ids are concatenated into the template text, while the
            // permissions are attached as a destructured property.
            _logger.Information("EmployeeChanged - cid: " + employee.CompanyId + " eid: " + employee.EmployeeId + " prms: {@EmployeePermissions}", employee.Permissions);
        }

        private void OnMessageDispatched(ApplicationMessage message)
        {
            if (message == null) return;
            _logger.Debug("Application Message Dispatched - " + message.GetType().Name + " Message: {@Message}", message);
        }

        private void OnNetworkStatusChanged(NetworkStatus status)
        {
            if (status == null) return;
            _logger.Information("NetworkStatus Changed - Type: \"" + status.ConnectionType + "\" IsConnected = \"" + status.HasConnection + "\"");
        }
    }
}
