/*
 * Registers the shared database, key-value store, generic data access and UI app with Autofac as
 * single instances.
 */
using Autofac;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.UI;

namespace VelraNia.Mobile
{
    public class SharedServiceModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The database path is read from PlatformInstallation, so that type must be resolvable
            // in the container.
            builder.Register(ctx => new DatabaseConfiguration(ctx.Resolve<PlatformInstallation>().DatabasePath)).AsSelf().SingleInstance();
            builder.RegisterType<VelraNiaDatabase>().AsSelf().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<KeyValueStore>().AsSelf().AsImplementedInterfaces().SingleInstance();

            builder.RegisterGeneric(typeof(SharedSQLiteDataAccess<>))
                .As(typeof(IDataAccess<>))
                .SingleInstance();

            // AutoActivate creates UIApp when the container is built, so its unauthorized-message
            // subscription exists even though nothing resolves it.
            builder.RegisterType<UIApp>()
                .AsSelf()
                .AutoActivate()
                .SingleInstance();
        }
    }
}
