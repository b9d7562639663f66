/*
 * Registers the customer and contact screens in Autofac under the view interfaces their
 * controllers resolve. Each registration builds a new fragment whenever it is resolved.
 * ExternallyOwned stops the container from disposing these fragments, leaving their lifetime to
 * Android's fragment lifecycle.
 */
using Autofac;
using VelraNia.Mobile.Droid.Features.Customer;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Customers.AddEditCustomers;

namespace VelraNia.Mobile.Droid.Customer
{
    public class CustomerContactModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // With the default scope, resolving the same interface twice yields two separate
            // fragment instances.
            builder.Register(ctx => new CustomerDetailsFragment())
                .As<ICustomerDetails>()
                .ExternallyOwned();

            builder.Register(ctx => new AddEditContactFragment())
                .As<IAddEditContact>()
                .ExternallyOwned();

            builder.Register(ctx => new ContactDetailsFragment())
                .As<IContactDetails>()
                .ExternallyOwned();

            builder.Register(ctx => new CustomerPickerFragment())
                .As<ICustomerPickerView>()
                .ExternallyOwned();

            builder.Register(ctx => new Features.Customer.AddEditCustomer.AddEditCustomerFragment())
                .As<IAddEditCustomerView>()
                .ExternallyOwned();


            builder.Register(ctx => new ContactListFragment())
                .As<IContactsListView>()
                .ExternallyOwned();
        }
    }
}
