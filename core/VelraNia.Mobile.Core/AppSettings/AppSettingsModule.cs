using Autofac;
using VelraNia.Mobile.Services.AppSettings;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Core.AppSettings
{
    public class AppSettingsModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // A single SettingsService over the key-value store serves the whole container
            // lifetime.
            builder.Register(ctx => new SettingsService(ctx.Resolve<IKeyValueStore>()))
                .As<ISettingsService>()
                .SingleInstance();
        }
    }
}
