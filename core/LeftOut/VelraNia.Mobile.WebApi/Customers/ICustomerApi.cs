using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.Customers
{
    /// <summary>
    /// Client contract for customer and contact records. Adds return AddedIntResponseModel items
    /// while updates return bare ints, so add and update results have to be read differently.
    /// Customers are fetched by int id, while quotes and invoices use Guid ids. UpdateJobContacts
    /// has no Async suffix but is awaited like the rest.
    /// </summary>
    public interface ICustomerApi
    {
        /// <summary>
        /// Gets the customer sync package.
        /// </summary>
        /// <param name="lastSync">The last sync.</param>
        /// <returns></returns>
        Task<SyncPackage<CustomerModel>> GetCustomerSyncPackage(DateTime lastSync);

        /// <summary>
        /// Adds the customers asynchronous.
        /// </summary>
        /// <param name="customers">The customers.</param>
        /// <returns></returns>
        Task<IEnumerable<AddedIntResponseModel>> AddCustomersAsync(IEnumerable<CustomerModel> customers);

        /// <summary>
        /// Updates the customers asynchronous.
        /// </summary>
        /// <param name="customers">The customers.</param>
        /// <returns></returns>
        Task<IEnumerable<int>> UpdateCustomersAsync(IEnumerable<CustomerModel> customers);

        /// <summary>
        /// Gets the customer asynchronous.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <returns></returns>
        Task<CustomerModel> GetCustomerAsync(int customerId);

        /// <summary>
        /// Adds the contacts asynchronous.
        /// </summary>
        /// <param name="contacts">The contacts.</param>
        /// <returns></returns>
        Task<IEnumerable<AddedIntResponseModel>> AddContactsAsync(IEnumerable<ContactModel> contacts);

        /// <summary>
        /// Updates the contacts asynchronous.
        /// </summary>
        /// <param name="contacts">The contacts.</param>
        /// <returns></returns>
        Task<IEnumerable<int>> UpdateContactsAsync(IEnumerable<ContactModel> contacts);

        /// <summary>
        /// Updates the job contacts asynchronous.
        /// </summary>
        /// <param name="jobContactModelList">The job contact model list.</param>
        /// <returns></returns>
        Task<IEnumerable<JobContactLinkModel>> UpdateJobContacts(IEnumerable<JobContactLinkModel> jobContactModelList);
    }
}
