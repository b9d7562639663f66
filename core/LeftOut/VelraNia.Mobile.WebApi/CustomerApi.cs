/*
 * Builds routes under the v2 customer endpoint and hands each request to the injected IWebApi,
 * which does the HTTP work and turns the reply into the declared result type. Customer and contact
 * writes are sent as lists, one POST per list. Reads are GETs keyed by a sync time or an id. No
 * method awaits, checks or changes anything, so errors and nulls come straight from IWebApi.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi
{
    public class CustomerApi : ICustomerApi
    {
        /// <summary>
        /// Every URL in the class starts from this relative route, so changing it moves all seven
        /// calls together.
        /// </summary>
        private const string V2_ROUTE = "api/mobile/v2/customer";
        private readonly IWebApi _webApi;

        public CustomerApi(IWebApi webApi)
        {
            _webApi = webApi;
        }

        public Task<SyncPackage<CustomerModel>> GetCustomerSyncPackage(DateTime lastSync)
        {
            // The invariant culture gives the server the same text whatever the device locale.
            // Escaping turns the slashes, space and colons in that text into %2F, %20 and %3A, so
            // the query string stays intact.
            var lastSyncString =
                Uri.EscapeDataString(lastSync.ToString(CultureInfo.InvariantCulture));
            var url = V2_ROUTE + "/syncpackage?LastSync=" + lastSyncString;

            return _webApi.GetAsync<SyncPackage<CustomerModel>>(url);
        }

        public Task<IEnumerable<AddedIntResponseModel>> AddCustomersAsync(IEnumerable<CustomerModel> customers)
        {
            var url = V2_ROUTE + "/createList";

            return _webApi.PostAsync<IEnumerable<AddedIntResponseModel>>(url, customers);
        }

        public Task<IEnumerable<int>> UpdateCustomersAsync(IEnumerable<CustomerModel> customers)
        {
            var url = V2_ROUTE + "/updateList";

            return _webApi.PostAsync<IEnumerable<int>>(url, customers);
        }

        public Task<CustomerModel> GetCustomerAsync(int customerId)
        {
            var url = $"{V2_ROUTE}/get/{customerId}";

            return _webApi.GetAsync<CustomerModel>(url);
        }

        public Task<IEnumerable<AddedIntResponseModel>> AddContactsAsync(IEnumerable<ContactModel> contacts)
        {
            var url = V2_ROUTE + "/contact/createList";

            return _webApi.PostAsync<IEnumerable<AddedIntResponseModel>>(url, contacts);
        }

        public Task<IEnumerable<int>> UpdateContactsAsync(IEnumerable<ContactModel> contacts)
        {
            var url = V2_ROUTE + "/contact/updateList";

            return _webApi.PostAsync<IEnumerable<int>>(url, contacts);
        }

        public Task<IEnumerable<JobContactLinkModel>> UpdateJobContacts(IEnumerable<JobContactLinkModel> jobContactModelList)
        {
            var url = $"{V2_ROUTE}/jobContact/updateList";

            return _webApi.PostAsync<IEnumerable<JobContactLinkModel>>(url, jobContactModelList);
        }
    }
}
