using Autofac;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Services.Groups;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Scheduling;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.WebApi;
using FluentCache;
using System;

namespace VelraNia.Mobile.Core.Scheduler
{
    public class ScheduleModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // One service for the app: the schedule screens listen to its change events.
            builder.Register(ctx =>
            {
                var api = ctx.Resolve<IScheduleEventApi>();
                // The factory is passed rather than a cache, so the service can swap in a new
                // cache after each change.
                var cache = ctx.Resolve<Func<ICache>>();
                var reporting = ctx.Resolve<IReportingService>();
                var groupService = ctx.Resolve<IGroupService>();
                // A delegate, so the current user is read at each call, not fixed when the service
                // is built.
                var userDel = ctx.Resolve<Func<User>>();
                var taskService = ctx.Resolve<ITaskService>();
                var jobService = ctx.Resolve<IJobService>();

                return new ScheduleService(api, cache, reporting, groupService, userDel, taskService, jobService);
            }).As<IScheduleService>().SingleInstance();
        }
    }
}
