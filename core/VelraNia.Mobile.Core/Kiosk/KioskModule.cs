/*
 * Registers KioskService as one shared instance, reachable through IKioskService or its concrete
 * type, both giving the same object.
 */
using Autofac;
using VelraNia.Mobile.Services.Kiosk;

namespace VelraNia.Mobile.Core.Kiosk
{
    internal class KioskModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder
                .RegisterType<KioskService>()
                .As<IKioskService>()
                .AsSelf()
                .SingleInstance();
        }
    }
}
