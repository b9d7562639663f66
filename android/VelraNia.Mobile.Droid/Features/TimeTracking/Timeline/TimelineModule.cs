/*
 * Registers the timeline and HIMLT fragments with Autofac under their view interfaces;
 * ExternallyOwned stops the container from disposing the fragments it creates.
 */
using Autofac;
using VelraNia.Mobile.UI.TimeTracking.Timeline;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Timeline
{
    public class TimelineModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TimelineFragment>().As<ITimelineView>().ExternallyOwned();
            builder.RegisterType<HIMLTFragment>().As<IHIMLTView>().ExternallyOwned();
        }
    }
}
