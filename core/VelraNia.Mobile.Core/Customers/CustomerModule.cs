/*
 * Registers the customer feature's mappers, data access objects and service with Autofac. The
 * mappers form a chain, customer to contact to phone, and each is built with the next one resolved
 * from the container. Data access is nested the same way, with contact access also needing phone
 * and job-contact access. The customer service pulls all of these together and is the only
 * registration here marked SingleInstance.
 */
using Autofac;
using VelraNia.FeatureFlags;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.WebApi;

namespace VelraNia.Mobile.Core.Customers
{
    public class CustomerModule : AutoRegisterModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Autofac runs these lambdas when a service is requested, not when it is registered,
            // so the contact mapper registered below is available here and the order of these
            // blocks does not matter.
            builder
                .Register(ctx => new CustomerDomainMapper(ctx.Resolve<IDomainMapper<Contact, ContactModel>>()))
                .As<IDomainMapper<Customer, CustomerModel>>();

            builder
                .Register(ctx => new ContactDomainMapper(ctx.Resolve<IDomainMapper<ContactPhone, ContactPhoneModel>>()))
                .As<IDomainMapper<Contact, ContactModel>>();

            builder
                .Register(ctx => new ContactPhoneDomainMapper())
                .As<IDomainMapper<ContactPhone, ContactPhoneModel>>();

            builder
                .Register(ctx =>
                {
                    var db = ctx.Resolve<IVelraNiaDatabase>();
                    var contactDataAccess = ctx.Resolve<IDataAccess<Contact>>();
                    // Customer data access reaches contacts through the contact data access
                    // registered next, which carries phone and job-contact access behind it.
                    return new CustomerDataAccess(db, contactDataAccess);
                })
                .As<IDataAccess<Customer>>();

            builder
                .Register(ctx =>
                {
                    var db = ctx.Resolve<IVelraNiaDatabase>();
                    var contactPhoneDataAccess = ctx.Resolve<IDataAccess<ContactPhone>>();
                    var jobContactDataAccess = ctx.Resolve<IDataAccess<JobContact>>();
                    return new ContactDataAccess(db, contactPhoneDataAccess, jobContactDataAccess);
                })
                .As<IDataAccess<Contact>>();

            builder
                .Register(ctx =>
                    {
                        var api = ctx.Resolve<ICustomerApi>();
                        var customerModelDomainMapper = ctx.Resolve<IDomainMapper<Customer, CustomerModel>>();
                        var contactModelDomainMapper = ctx.Resolve<IDomainMapper<Contact, ContactModel>>();
                        var networkStatus = ctx.Resolve<INetworkStatus>();
                        var customerDataAccess = ctx.Resolve<IDataAccess<Customer>>();
                        var jobContactDataAccess = ctx.Resolve<IDataAccess<JobContact>>();
                        var quoteDataAccess = ctx.Resolve<IDataAccess<Quote>>();
                        // Func<User> is Autofac's factory relationship, so the singleton service
                        // can obtain a User each time it calls the factory instead of holding one
                        // fixed at construction.
                        var userFactory = ctx.Resolve<System.Func<User>>();
                        var contactDataAccess = ctx.Resolve<IDataAccess<Contact>>();
                        var syncSettingsService = ctx.Resolve<ISyncSettingsService>();
                        var featureSet = ctx.Resolve<IFeatureSet<Features>>();

                        // Arguments are positional and follow CustomerService's constructor order,
                        // which differs from the resolve order above: the user factory comes
                        // before contact and job-contact access here.
                        return new CustomerService(
                            api,
                            customerModelDomainMapper,
                            contactModelDomainMapper,
                            networkStatus,
                            customerDataAccess,
                            userFactory,
                            contactDataAccess,
                            jobContactDataAccess,
                            quoteDataAccess,
                            syncSettingsService,
                            featureSet);
                    })
                .SingleInstance()
                .As<ICustomerService>();
        }
    }
}
