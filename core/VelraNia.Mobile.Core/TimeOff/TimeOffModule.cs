/*
 * Registers the time-off services with Autofac. ITimeOffService is built from the time-off API,
 * the reporting service, a cache factory and a current-user delegate. The TimeOffRequestPager,
 * which serves pages of TimeOffRequestModel, is then built on whatever ITimeOffService the
 * container resolves.
 */
using Autofac;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.TimeOff;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Models;
using VelraNia.Mobile.WebApi;
using FluentCache;
using System;

namespace VelraNia.Mobile.Core.TimeOff
{
    public class TimeOffModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(ctx =>
            {
                var timeOffApi = ctx.Resolve<ITimeOffApi>();
                var reportingService = ctx.Resolve<IReportingService>();
                // The cache is resolved as a factory rather than a single instance, so the service
                // can obtain an ICache each time it calls it.
                var cache = ctx.Resolve<Func<ICache>>();
                var userDel = ctx.Resolve<Func<Domain.Authentication.User>>();

                return new TimeOffService(timeOffApi, reportingService, cache, userDel);
            }).As<ITimeOffService>();


            builder.Register(ctx =>
            {
                var service = ctx.Resolve<ITimeOffService>();
                return new TimeOffRequestPager(service);
            }).As<PageableCollection<TimeOffRequestModel>>();

        }
    }
}
