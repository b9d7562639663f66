/*
 * Registers the sync screen driver under ViewDriver of ISyncView so ViewFactory.GetView can
 * resolve it; ExternallyOwned leaves disposal to the caller.
 */
using Autofac;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.UI.Sync;

namespace VelraNia.Mobile.UI.Synchronization
{
    public class SynchronizationModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // All five dependencies come from the container, so this driver can be resolved
            // without a param.
            builder.Register((ctx, paramz) => new SyncViewDriver(ctx.Resolve<ISyncView>(),
                                                                 ctx.Resolve<Interfaces.ISynchronizer>(),
                                                                 ctx.Resolve<IReportingService>(),
                                                                 ctx.Resolve<Services.Employees.IEmployeeService>(),
                                                                 ctx.Resolve<Interfaces.INetworkStatus>()))
                   .As<ViewDriver<ISyncView>>()
                   .ExternallyOwned();
        }
    }

}
