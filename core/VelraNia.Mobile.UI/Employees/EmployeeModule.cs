/*
 * Registers an Autofac factory that builds a new employee picker driver on each resolve. The
 * factory takes the view, reporting, network-status and push-notification services from the
 * container, and takes the picker parameters from a typed parameter the caller passes at resolve
 * time.
 */
using Autofac;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.Pickers.EmployeePicker;

namespace VelraNia.Mobile.UI.Employees
{
    public class EmployeeModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register((ctx, paramz) =>
            {
                var view = ctx.Resolve<IEmployeePickerView>();
                var service = ctx.Resolve<IReportingService>();
                var netStatus = ctx.Resolve<INetworkStatus>();
                var viewParams = paramz.TypedAs<EmployeePickerParams>();
                var pushObjectService = ctx.Resolve<IPushObjectEventNotification>();

                return new EmployeePickerViewDriver(view, service, netStatus, viewParams, pushObjectService);
            }).As<PickerViewDriverBase<IEmployeePickerView, EmployeePickerItem>>()
              .ExternallyOwned();
        }
    }
}
