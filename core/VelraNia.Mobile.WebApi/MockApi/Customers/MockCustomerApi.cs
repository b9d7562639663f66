/*
 * Implements ICustomerApi from canned data and echoes. Reads come from MockDataForCustomerApi, and
 * add and update calls answer with identifiers taken from the models passed in. Nothing is stored
 * between calls, so a customer or contact sent to an add or update method never appears in a later
 * read.
 */
using VelraNia.Mobile.Models;
using VelraNia.Mobile.WebApi.Customers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi.Customers
{
    public class MockCustomerApi : ICustomerApi
    {
        /// <summary>
        /// lastSync is not used; the package depends only on
        /// MockDataForCustomerApi.GetCustomerData.
        /// </summary>
        public Task<SyncPackage<CustomerModel>> GetCustomerSyncPackage(DateTime lastSync)
        {
            return Task.FromResult(MockDataForCustomerApi.GetCustomerData());
        }

        public Task<IEnumerable<AddedIntResponseModel>> AddCustomersAsync(IEnumerable<CustomerModel> customers)
        {
            // Select is lazy, so the response objects are built only when the caller enumerates
            // the result, and they are built again on each enumeration. A customer with CustomerId
            // 7 maps to ServerId 7, with its RemoteId copied unchanged.
            return Task.FromResult(customers.Select(customer => new AddedIntResponseModel
            {
                RemoteId = customer.RemoteId,
                ServerId = customer.CustomerId
            }));
        }

        public Task<IEnumerable<int>> UpdateCustomersAsync(IEnumerable<CustomerModel> customers)
        {
            return Task.FromResult(customers.Select(x => x.CustomerId));
        }

        public Task<CustomerModel> GetCustomerAsync(int customerId)
        {
            // customerId is ignored. The result is the first individual customer, or null if that
            // sequence is empty.
            return Task.FromResult(MockDataForCustomerApi.GetIndividualCustomers().FirstOrDefault());
        }

        public Task<IEnumerable<AddedIntResponseModel>> AddContactsAsync(IEnumerable<ContactModel> contacts)
        {
            return Task.FromResult(contacts.Select(x => new AddedIntResponseModel
            {
                RemoteId = x.RemoteId,
                ServerId = x.ContactId
            }));
        }

        public Task<IEnumerable<int>> UpdateContactsAsync(IEnumerable<ContactModel> contacts)
        {
            return Task.FromResult(contacts.Select(x => x.ContactId));
        }

        public Task<IEnumerable<JobContactLinkModel>> UpdateJobContacts(IEnumerable<JobContactLinkModel> jobContactModelList)
        {
            // Returns the caller's own sequence instance unchanged.
            return Task.FromResult(jobContactModelList);
        }
    }
}
