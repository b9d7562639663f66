/*
 * Registers the crew clock index and confirm fragments with Autofac under their view interfaces,
 * marked externally owned so the container does not dispose them.
 */
using Android.Runtime;
using VelraNia.Mobile.UI.CrewClock;
using Autofac;
using Java.Interop;

namespace VelraNia.Support.Droid.Features.CrewClock
{
    public class CrewClockPageModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<CrewClockIndexFragment>()
                   .As<ICrewClockIndexView>()
                   .ExternallyOwned();

            builder.RegisterType<CrewClockConfirmFragment>()
                   .As<ICrewClockConfirmView>()
                   .ExternallyOwned();
        }
    }
}
