/*
 * Registers the authentication components with Autofac. The current User is computed on every
 * resolve from IEmployeeService.User: an Employee yields an AuthenticatedUser wrapping it, and
 * anything else, null included, yields an UnauthenticatedUser. IObservable<User> is forwarded to
 * the authenticator's CurrentUser. The Authenticator is a single instance, so every consumer of
 * that observable reaches the same object.
 */
using Autofac;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Reminders;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.WebApi;
using Serilog;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.Core.Authentication
{
    public class AuthenticatorModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The cast gives both branches of the conditional the common type User, which the
            // lambda needs for its return type.
            builder.Register(ctx => ctx.Resolve<IEmployeeService>().User is Employee user ? (User) new AuthenticatedUser(user) : new UnauthenticatedUser())
                .As<User>();

            // Because IAuthenticator is a singleton, every resolve of this observable returns
            // CurrentUser from the same Authenticator.
            builder.Register(ctx => ctx.Resolve<IAuthenticator>().CurrentUser).As<IObservable<User>>();

            // ResolveNamed picks the IWebApi registered under the key "common" rather than a
            // default IWebApi registration.
            builder.Register(ctx => new AuthenticatorSupport(ctx.ResolveNamed<IWebApi>("common"), ctx.Resolve<IAuthApi>(), ctx.Resolve<ISynchronizer>(), ctx.Resolve<IEmployeeService>(),
                ctx.Resolve<ITimeClock>(), ctx.Resolve<IVelraNiaDatabase>(), ctx.Resolve<IReportingService>(), ctx.Resolve<IDomainMapper<Employee, Models.EmployeeModel>>(),
                ctx.Resolve<IDomainMapper<EmployeePermission, Models.EmployeePermissionModel>>(), ctx.Resolve<ICommentService>(), ctx.Resolve<ISyncSettingsService>(), ctx.Resolve<IKeyValueStore>(),
                ctx.Resolve<ILocalizedStrings>(), ctx.Resolve<IReminderDefaults>(), ctx.Resolve<INotificationRegistry>()))
              .As<IAuthenticatorSupport>();

            // SingleInstance makes the container build one Authenticator for its lifetime, so its
            // dependencies, including a new IAuthenticatorSupport, are resolved only once, when it
            // is first built.
            builder.Register(ctx => new Authenticator(ctx.Resolve<IAuthenticatorSupport>(), ctx.Resolve<INetworkMonitor>(), ctx.Resolve<IAuthApi>(), ctx.Resolve<IEmployeeService>(),
                ctx.Resolve<IReportingService>(), ctx.Resolve<Geofencing.ICSGeofenceService>(), ctx.Resolve<ILogger>(), ctx.Resolve<ITimeClock>(), ctx.Resolve<ISynchronizer>(),
                ctx.Resolve<Services.ClockEvents.IClockEventService>(), ctx.Resolve<ILocalizedStrings>()))
              .As<IAuthenticator>()
              .SingleInstance();
        }
    }
}
