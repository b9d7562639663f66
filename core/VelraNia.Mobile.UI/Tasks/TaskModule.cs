/*
 * Registers the task picker and task add drivers for ViewFactory. The picker goes under
 * PickerViewDriverBase for GetPickerView, and the add screen goes under ViewDriver for GetView.
 * Both are ExternallyOwned, so the container leaves disposal to whoever takes the view.
 */
using Autofac;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.TimeTracking;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.UI.TimeTracking.TaskAdd;
using VelraNia.Mobile.UI.TimeTracking.TaskPicker;
using VelraNia.Mobile.WebApi;
using DM = VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.UI.Tasks
{
    public class TaskModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The picker is built from the TaskPickerParams passed at resolve time, so it must be
            // requested through the GetPickerView overload that takes a param.
            builder.Register((ctx, paramz) => new TaskPickerViewDriver(ctx.Resolve<ITaskPickerView>(),
                                                                       paramz.TypedAs<TaskPickerParams>(),
                                                                       ctx.Resolve<IReportingService>(),
                                                                       ctx.Resolve<IEmployeeService>(),
                                                                       ctx.Resolve<INetworkStatus>(),
                                                                       ctx.Resolve<IPushObjectEventNotification>()))
                   .As<PickerViewDriverBase<ITaskPickerView, TaskPickerItem>>()
                   .ExternallyOwned();

            // The add screen's view is IJobTaskAddView closed over TaskModel, and it receives a
            // mapper typed from the domain TaskCode to TaskModel along with the task API and
            // service.
            builder.Register(ctx => new TaskAddViewDriver(ctx.Resolve<IJobTaskAddView<TaskModel>>(),
                                                          ctx.Resolve<ITaskApi>(),
                                                          ctx.Resolve<ITaskService>(),
                                                          ctx.Resolve<IReportingService>(),
                                                          ctx.Resolve<IDomainMapper<DM.TaskCode, TaskModel>>()))
                   .As<ViewDriver<IJobTaskAddView<TaskModel>>>()
                   .ExternallyOwned();
        }
    }
}
