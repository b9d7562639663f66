/*
 * Registers a factory that builds the scheduler picker view driver and exposes it as the driver
 * for ISchedulerPickerView. The view, reporting service and key-value store come from the
 * container, while the options come from a parameter passed in at resolve time.
 */
using Autofac;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.UI.Drivers;
using VelraNia.Mobile.UI.ViewModels;
using VelraNia.Mobile.UI.Views;

namespace VelraNia.Mobile.UI.Controls
{
    public class SchedulerPickerModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register((ctx, paramz) =>
                {
                    var view = ctx.Resolve<ISchedulerPickerView>();
                    var reporting = ctx.Resolve<IReportingService>();
                    var keyValueStore = ctx.Resolve<IKeyValueStore>();
                    // Options are not registered services, so each resolve call must pass a
                    // SchedulerPickerOptions typed parameter.
                    var options = paramz.TypedAs<SchedulerPickerOptions>();
                    return new SchedulerPickerViewDriver(view, reporting, options, keyValueStore);
                })
                .As<ViewDriver<ISchedulerPickerView>>().ExternallyOwned();
        }
    }
}
