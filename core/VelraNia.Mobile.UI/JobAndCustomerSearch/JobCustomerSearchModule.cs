/*
 * Registers the container driver and the combined search driver with Autofac under their base
 * driver types. Each registration builds its driver from container services plus one view
 * parameter object that the caller must supply when resolving. Autofac's TypedAs fails if no
 * parameter of that type is given.
 */
using Autofac;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.Pickers;

namespace VelraNia.Mobile.UI.JobAndCustomerSearch
{
    public class JobCustomerSearchModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // ExternallyOwned means the container never disposes these drivers, so whoever
            // resolves one is responsible for its lifetime.
            builder.Register((ctx, paramz) => new JobCustomerContainerViewDriver(
                view: ctx.Resolve<IJobCustomerContainerView>(),
                pickerHelper: ctx.Resolve<IPickerHelper>(),
                viewParams: paramz.TypedAs<JobCustomerContainerViewParam>(),
                synchronizer: ctx.Resolve<ISynchronizer>(),
                reportingService: ctx.Resolve<IReportingService>(),
                keyValueStore: ctx.Resolve<IKeyValueStore>()
            )).As<ViewDriver<IJobCustomerContainerView>>().ExternallyOwned();

            // Registered as PickerViewDriverBase, so callers resolve it by the picker base type
            // with JobCustomerSearchItem rows.
            builder.Register((ctx, paramz) => new JobCustomerSearchViewDriver(
                view: ctx.Resolve<IJobCustomerSearchView>(),
                reportingService: ctx.Resolve<IReportingService>(),
                viewParams: paramz.TypedAs<JobCustomerSearchViewParam>(),
                networkStatus: ctx.Resolve<INetworkStatus>(),
                pickerHelper: ctx.Resolve<IPickerHelper>(),
                synchronizer: ctx.Resolve<ISynchronizer>(),
                pushObjectEventNotification: ctx.Resolve<IPushObjectEventNotification>()
            )).As<PickerViewDriverBase<IJobCustomerSearchView, JobCustomerSearchItem>>().ExternallyOwned();
        }
    }
}
