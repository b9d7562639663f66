/*
 * Registers the crew clock index and confirm fragments with Autofac as their view interfaces,
 * marked externally owned so the container never disposes them.
 */
using Autofac;
using VelraNia.Mobile.UI.CrewClock;

namespace VelraNia.Mobile.Droid.Features.CrewClock
{
    public class CrewClockPageModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(ctx => new CrewClockIndexFragment()).As<ICrewClockIndexView>().ExternallyOwned();
            builder.Register(ctx => new CrewClockConfirmFragment()).As<ICrewClockConfirmView>().ExternallyOwned();
        }
    }
}
