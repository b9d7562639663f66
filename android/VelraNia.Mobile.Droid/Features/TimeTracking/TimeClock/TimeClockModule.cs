/*
 * Registers the time clock and announcement fragments as their view interfaces in Autofac, marked
 * externally owned so the container never disposes the resolved instances.
 */
using Autofac;
using VelraNia.Mobile.UI.TimeTracking.TimeClock;
using VelraNia.Mobile.Droid.Features.TimeTracking.TimeClock;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.TimeClock
{
    public class TimeClockModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TimeClockFragment>().As<ITimeClockView>().ExternallyOwned();
            builder.RegisterType<AnnouncementFragment>().As<IAnnouncementView>().ExternallyOwned();
        }
    }
}
