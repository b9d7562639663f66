using Autofac;
using VelraNia.Mobile.UI.JobAndCustomerSearch;

namespace VelraNia.Mobile.Droid.Features.JobAndCustomerSearch
{
    public class JobCustomerSearchModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // A new fragment is created on every resolve. ExternallyOwned stops Autofac from
            // disposing it, leaving its lifetime to the fragment manager.
            builder.Register(ctx => new JobCustomerSearchFragment()).As<IJobCustomerSearchView>().ExternallyOwned();
        }
    }
}
