/*
 * Wires the task feature into an Autofac container: a mapper between TaskCode and TaskModel, a
 * TaskService built from data access, settings, job, API, network and reporting services, and a
 * TaskDataAccess that serves as IDataAccess<TaskCode>. Each factory lambda resolves its
 * dependencies only when its service is requested, so TaskService can use the TaskDataAccess
 * registered after it.
 */
using Autofac;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.AppSettings;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.WebApi;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Core.Tasks
{
    public class TaskModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // With no lifetime call, Autofac creates a new mapper on every resolve, and the same
            // holds for the other two registrations.
            builder.Register(ctx => new TaskDomainMapper()).As<IDomainMapper<TaskCode, TaskModel>>();
            builder.Register(ctx =>
            {
                var dataAccess = ctx.Resolve<IDataAccess<TaskCode>>();
                var lastUsedEmployeeAccess = ctx.Resolve<IDataAccess<LastUsedEmployeeItem>>();
                var groupAccess = ctx.Resolve<IDataAccess<Group>>();
                var taskDomainMapper = ctx.Resolve<IDomainMapper<TaskCode, TaskModel>>();
                var settingsService = ctx.Resolve<ISettingsService>();
                var jobService = ctx.Resolve<IJobService>();
                var taskApi = ctx.Resolve<ITaskApi>();
                var networkStatus = ctx.Resolve<INetworkStatus>();
                var reportingSevice = ctx.Resolve<VelraNia.Mobile.IReportingService>();

                return new TaskService(dataAccess, lastUsedEmployeeAccess, groupAccess, taskDomainMapper, settingsService, jobService, taskApi, networkStatus, reportingSevice);
            }).As<ITaskService>();
            // Supplies the IDataAccess<TaskCode> that the TaskService factory above resolves,
            // combining the database with the restriction-group and restriction-employee
            // accessors.
            builder.Register(ctx =>
            {
                var velraNiaDatabase = ctx.Resolve<IVelraNiaDatabase>();
                var taskRestrictionGroupDataAccess = ctx.Resolve<IDataAccess<TaskRestrictionGroup>>();
                var taskRestrictionEmployeeDataAccess = ctx.Resolve<IDataAccess<TaskRestrictionEmployee>>();

                return new TaskDataAccess(velraNiaDatabase, taskRestrictionGroupDataAccess, taskRestrictionEmployeeDataAccess);
            }).As<IDataAccess<TaskCode>>();
        }
    }
}
