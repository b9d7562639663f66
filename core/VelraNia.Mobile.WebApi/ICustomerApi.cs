/*
 * Declares the asynchronous customer and contact operations. They cover a sync package fetched by
 * last-sync time, a single customer lookup by id, and batch add and update calls for customers and
 * contacts. Adds return AddedIntResponseModel items, while updates return plain integers.
 * Job-contact links are sent and returned as JobContactLinkModel sequences.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;
using Newtonsoft.Json.Linq;

namespace VelraNia.Mobile.WebApi
{
    public interface ICustomerApi
    {
        Task<SyncPackage<CustomerModel>> GetCustomerSyncPackage(DateTime lastSync);

        Task<IEnumerable<AddedIntResponseModel>> AddCustomersAsync(IEnumerable<CustomerModel> customers);

        Task<IEnumerable<int>> UpdateCustomersAsync(IEnumerable<CustomerModel> customers);

        Task<CustomerModel> GetCustomerAsync(int customerId);

        Task<IEnumerable<AddedIntResponseModel>> AddContactsAsync(IEnumerable<ContactModel> contacts);

        Task<IEnumerable<int>> UpdateContactsAsync(IEnumerable<ContactModel> contacts);

        Task<IEnumerable<JobContactLinkModel>> UpdateJobContacts(
            IEnumerable<JobContactLinkModel> jobContactModelList);
    }
}
