/*
 * Registers VersionService as the single IVersionService, resolving all eight constructor
 * dependencies from the container. It is not auto-activated, so it is built on first resolve. The
 * user dependency is a factory, so the authentication state is read at call time.
 */
using Autofac;
using VelraNia.Mobile.Core.Versioning;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.Versioning;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.WebApi;
using System;

namespace VelraNia.Mobile.Core.Versioning
{
    public class VersionModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(ctx =>
                 new VersionService(ctx.Resolve<INetworkMonitor>(),
                                    ctx.Resolve<IVersionApi>(),
                                    ctx.Resolve<Services.DataPersistence.IKeyValueStore>(),
                                    ctx.Resolve<PlatformInfo>(),
                                    ctx.Resolve<IReportingService>(),
                                    ctx.Resolve<Serilog.ILogger>(),
                                    ctx.Resolve<FluentCache.ICache>(),
                                    ctx.Resolve<Func<Domain.Authentication.User>>()))
                  .As<IVersionService>()
                  .SingleInstance();
        }
    }
}
