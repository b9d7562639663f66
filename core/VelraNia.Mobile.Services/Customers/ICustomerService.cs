using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Services.Customers
{
    public interface ICustomerService
    {
        IEnumerable<Customer> GetAllCustomers();
        IEnumerable<Customer> GetAllSortedCustomers();
        /// <summary>
        /// These lookups take the local id; GetCustomerByServerId takes the server's id.
        /// </summary>
        Contact GetContactByLocalId(int id);
        Customer GetCustomerByLocalId(int id);
        Customer GetCustomerByServerId(int customerId);
        Task<bool> SaveCustomer(Customer customer);
        Task<bool> AddContactToCustomer(Customer customer, Contact contact);
        IEnumerable<JobContact> GetJobContactByJobId(int jobId);
        Task<bool> AddJobContact(int contactId, int jobId);
        Task<bool> DeleteJobContacts(IEnumerable<int> contactIdList, int jobId);
        Task<bool> SyncCustomers();
        Task<bool> SendCustomers();
        Task<IEnumerable<Contact>> GetContactsByIdList(IEnumerable<int> idList);
        Task<IEnumerable<Customer>> GetCustomersByIdList(IEnumerable<int> idList);
        Task<bool> PushObjectSyncChanged(int customerId);
    }
}
