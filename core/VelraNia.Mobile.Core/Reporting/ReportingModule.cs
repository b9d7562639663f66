/*
 * Registers one shared reporting transport in Autofac. App Center is chosen when the configured
 * environment has a key, and local Serilog logging when that key is null, empty or whitespace.
 */
using Autofac;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.UI;
using Serilog;

namespace VelraNia.Mobile.Core.Reporting
{
    public class ReportingModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Because the registration is SingleInstance, this factory runs once per container, so
            // App Center is started at most once.
            builder.Register<IReportingTransport>(ctx =>
            {
                var appCenterKey = ctx.Resolve<Configuration>().Environment.AppCenterKey;
                if (string.IsNullOrWhiteSpace(appCenterKey))
                {
                    return new LocalLoggingReportingTransport(ctx.Resolve<ILogger>());
                }

                return new AppCenterReportingTransport(appCenterKey);
            })
            .As<IReportingTransport>()
            .SingleInstance();
        }
    }
}
