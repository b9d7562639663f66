/*
 * Registers a factory that builds the sync view driver from the synchronizer, the sync view,
 * reporting, network status and the employee service. The driver is exposed as ViewDriver of
 * ISyncView and is externally owned, so the container does not dispose it.
 */
using Autofac;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.UI.Sync;

namespace VelraNia.Mobile.Core.Sync
{
    public class SyncModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(
                (ctx, paramz) => {
                    var synchronizer = ctx.Resolve<ISynchronizer>();
                    var view = ctx.Resolve<ISyncView>();
                    var reportingService = ctx.Resolve<IReportingService>();
                    // The current user is resolved here but not passed to the driver.
                    var user = ctx.Resolve<System.Func<VelraNia.Mobile.Domain.Authentication.User>>();
                    var netStatus = ctx.Resolve<INetworkStatus>();
                    var employeeService = ctx.Resolve<IEmployeeService>();

                    // Argument order follows the constructor: view, synchronizer, reporting,
                    // employees, then network status.
                    return new SyncViewDriver(view, synchronizer, reportingService, employeeService, netStatus);
                }
            )
            .As<ViewDriver<ISyncView>>().ExternallyOwned();
        }
    }
}
