/*
 * MockCustomerApi answers ICustomerApi with completed tasks and stores nothing. Sync and
 * single-customer reads come from MockDataForCustomerApi, while add, update and link calls echo
 * back data taken from their inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi.MockApi
{
    public class MockCustomerApi : ICustomerApi
    {
        public Task<SyncPackage<CustomerModel>> GetCustomerSyncPackage(DateTime lastSync)
        {
            return Task.FromResult(MockDataForCustomerApi.GetCustomerData());
        }

        public Task<IEnumerable<AddedIntResponseModel>> AddCustomersAsync(IEnumerable<CustomerModel> customers)
        {
            // ServerId is the customer's own CustomerId, with no offset applied. The projection is
            // lazy and runs when the caller enumerates the result.
            return Task.FromResult(customers
                .Select(customer => new AddedIntResponseModel
                {
                    RemoteId = customer.RemoteId,
                    ServerId = customer.CustomerId,
                    RecordLevel = RecordLevel.None
                })
            );
        }

        public Task<IEnumerable<int>> UpdateCustomersAsync(IEnumerable<CustomerModel> customers)
        {
            return Task.FromResult(customers.Select(it => it.CustomerId));
        }

        public Task<CustomerModel> GetCustomerAsync(int customerId)
        {
            // customerId is not consulted: the first individual customer is returned, or null if
            // that list is empty.
            return Task.FromResult(MockDataForCustomerApi.GetIndividualCustomers().FirstOrDefault());
        }

        public Task<IEnumerable<AddedIntResponseModel>> AddContactsAsync(IEnumerable<ContactModel> contacts)
        {
            return Task.FromResult(contacts
                .Select(it => new AddedIntResponseModel
                {
                    RemoteId = it.RemoteId,
                    ServerId = it.ContactId,
                    RecordLevel = RecordLevel.None
                })
            );
        }

        public Task<IEnumerable<int>> UpdateContactsAsync(IEnumerable<ContactModel> contacts)
        {
            return Task.FromResult(contacts.Select(it => it.ContactId));
        }

        public Task<IEnumerable<JobContactLinkModel>> UpdateJobContacts(IEnumerable<JobContactLinkModel> jobContactModelList)
        {
            // Hands back the very sequence it was given, without projecting or copying it.
            return Task.FromResult(jobContactModelList);
        }
    }
}
