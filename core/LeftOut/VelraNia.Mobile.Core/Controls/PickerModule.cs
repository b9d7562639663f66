/*
 * Registers picker view drivers and their item adapters with Autofac. Each driver factory resolves
 * its view, configuration and reporting service, then reads per-call options from the typed
 * parameters supplied when it is resolved. The generic picker's options name adapter types, which
 * are resolved from the container; the employee and job adapters registered at the end are
 * resolvable by their own type for that purpose. Drivers are externally owned, so the code that
 * resolves them, not the container, is responsible for disposing them.
 */
using System.Linq;
using Autofac;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.UI.Drivers;
using VelraNia.Mobile.UI.Pickers.EmployeePicker;
using VelraNia.Mobile.UI.ViewModels;
using VelraNia.Mobile.UI.Views;

namespace VelraNia.Mobile.Core.Controls
{
    public class PickerModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Resolving this driver requires a PickerOptions typed parameter; Autofac throws if
            // none of that type is passed.
            builder.Register<PickerViewDriver>((ctx, paramz) =>
            {
                var view = ctx.Resolve<IPickerView>();
                var configuration = ctx.Resolve<Domain.Configuration>();
                var reporting = ctx.Resolve<ReportingService>();
                var options = paramz.TypedAs<PickerOptions>();
                var types = options.ItemAdapterTypes;
                // Each listed type is resolved by its concrete type, and OfType drops any resolved
                // object that is not a PickerItemAdapter rather than failing.
                var itemAdapters = types.Select(t => ctx.Resolve(t))
                    .OfType<PickerItemAdapter>();
                return new PickerViewDriver(view, configuration, reporting, itemAdapters, options.SelectionMade);
            }).As<ViewDriver<IPickerView>>()
            .ExternallyOwned();

            builder.Register<EmployeePickerViewDriver>((ctx, paramz) =>
            {
                var view = ctx.Resolve<IEmployeePickerView>();
                var configuration = ctx.Resolve<Domain.Configuration>();
                var reporting = ctx.Resolve<ReportingService>();
                var svcEmployee = ctx.Resolve<Services.Employees.IEmployeeService>();
                var options = paramz.TypedAs<EmployeePickerOptions>();
                return new EmployeePickerViewDriver(view, configuration, reporting, options, svcEmployee);
            }).As<ViewDriver<IEmployeePickerView>>()
            .ExternallyOwned();

            // AsSelf lets the generic picker resolve this adapter by its concrete type, and the
            // "Employees" name allows keyed lookup. PreserveExistingDefaults keeps any earlier
            // registration as the default instead of replacing it.
            builder
                .Register(ctx =>
                {
                    var employeeService = ctx.Resolve<Services.Employees.IEmployeeService>();
                    var userFactory = ctx.Resolve<System.Func<Domain.Authentication.User>>();
                    return new EmployeePickerItemAdapter(employeeService, userFactory);
                })
                .AsSelf()
                .PreserveExistingDefaults()
                .Named<PickerItemAdapter>("Employees");

            builder.Register(ctx =>
                {
                    var jobService = ctx.Resolve<Services.Jobs.IJobService>();
                    var userFactory = ctx.Resolve<System.Func<Domain.Authentication.User>>();
                    return new JobPickerItemAdapter(jobService, userFactory);
                })
                .AsSelf()
                .PreserveExistingDefaults()
                .Named<PickerItemAdapter>("Jobs");
        }
    }
}
