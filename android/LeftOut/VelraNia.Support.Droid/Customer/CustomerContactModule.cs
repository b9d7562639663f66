/*
 * Registers the customer and contact details fragments as their view interfaces for Autofac.
 */
using Autofac;
using VelraNia.Mobile.UI.Customers;

namespace VelraNia.Support.Droid.Customer
{
	public class CustomerContactModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // ExternallyOwned stops Autofac from disposing these fragments; the code that gets
            // them is responsible for their lifetime.
            builder.RegisterType<CustomerDetailsFragment>().As<ICustomerDetails>().ExternallyOwned();

            builder.RegisterType<ContactDetailsFragment>().As<IContactDetails>().ExternallyOwned();
        }
    }
}
