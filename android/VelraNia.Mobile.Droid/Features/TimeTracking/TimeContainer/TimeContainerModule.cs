/*
 * Registers the Android fragments behind the time container and job/customer container view
 * interfaces with Autofac. ExternallyOwned keeps the container from disposing them.
 */
using Autofac;
using VelraNia.Mobile.Droid.Features.JobAndCustomerSearch;
using VelraNia.Mobile.UI.JobAndCustomerSearch;
using VelraNia.Mobile.UI.TimeTracking.TimeContainer.View;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.TimeContainer
{
    public class TimeContainerModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TimeContainerFragment>().As<ITimeContainerView>().ExternallyOwned();
            builder.RegisterType<JobCustomerContainerFragment>().As<IJobCustomerContainerView>().ExternallyOwned();
        }
    }
}
