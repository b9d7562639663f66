/*
 * Registers TimesheetService as ITimesheetService in Autofac, passing it the cache, the timesheet
 * and clock-event APIs and a delegate that yields the current user when called.
 */
using Autofac;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Services.Timesheets;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.WebApi;
using FluentCache;
using System;

namespace VelraNia.Mobile.Core.Timesheets
{
    public class TimesheetsModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(ctx =>
            {
                // A single ICache is resolved here and kept by the service, unlike the time-off
                // registration, which takes a factory.
                var cache = ctx.Resolve<ICache>();
                var timesheetApi = ctx.Resolve<ITimeSheetApi>();
                var clocksApi = ctx.Resolve<IClockEventApi>();
                var userDel = ctx.Resolve<Func<User>>();
                return new TimesheetService(cache, timesheetApi, clocksApi, userDel);
            }).As<ITimesheetService>();

        }
    }
}
