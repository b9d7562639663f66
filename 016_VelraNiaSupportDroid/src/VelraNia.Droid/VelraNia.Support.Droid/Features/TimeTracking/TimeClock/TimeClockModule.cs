using Autofac;
using VelraNia.Mobile.UI.TimeTracking.TimeClock;
using VelraNia.Support.Droid.Features.TimeClock;

namespace VelraNia.Support.Droid.Features.TimeTracking.TimeClock
{
    public class TimeClockModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TimeClockFragment>().As<ITimeClockView>().ExternallyOwned();
        }
    }
}
