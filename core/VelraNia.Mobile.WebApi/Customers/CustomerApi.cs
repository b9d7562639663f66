/*
 * Builds a route under the v2 customer path for each customer, contact and job-contact call and
 * hands it to the injected IWebApi, which does the HTTP work and deserialization. Reads go through
 * GetAsync; batch creates and updates post the whole collection in one request and return the
 * server's per-item results. The class holds no state besides the IWebApi reference.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi.Customers
{
  public class CustomerApi : ICustomerApi
  {
    private const string V2_ROUTE = "api/mobile/v2/customer";

    private readonly IWebApi _api;

    public CustomerApi(IWebApi api)
    {
      _api = api;
    }

    public async Task<SyncPackage<CustomerModel>> GetCustomerSyncPackage(DateTime lastSync)
    {
      // The invariant culture gives the MM/dd/yyyy HH:mm:ss form whatever the device locale is.
      // Escaping is needed because that form has slashes, a space and colons, which become %2F,
      // %20 and %3A.
      var escapedLastSync = Uri.EscapeDataString(lastSync.ToString(CultureInfo.InvariantCulture));

      // The query key comes from the LastSync property name, so the query string reads LastSync=
      // followed by the escaped timestamp.
      return await _api.GetAsync<SyncPackage<CustomerModel>>(
        $"{V2_ROUTE}/syncpackage?{nameof(SyncPackageRequestModel.LastSync)}={escapedLastSync}");
    }

    public async Task<IEnumerable<AddedIntResponseModel>> AddCustomersAsync(IEnumerable<CustomerModel> customers) =>
      await _api.PostAsync<IEnumerable<AddedIntResponseModel>>($"{V2_ROUTE}/createList", customers);

    public async Task<IEnumerable<int>> UpdateCustomersAsync(IEnumerable<CustomerModel> customers) =>
      await _api.PostAsync<IEnumerable<int>>($"{V2_ROUTE}/updateList", customers);

    public async Task<CustomerModel> GetCustomerAsync(int customerId) =>
      await _api.GetAsync<CustomerModel>($"{V2_ROUTE}/get/{customerId}");

    public async Task<IEnumerable<AddedIntResponseModel>> AddContactsAsync(IEnumerable<ContactModel> contacts) =>
      await _api.PostAsync<IEnumerable<AddedIntResponseModel>>($"{V2_ROUTE}/contact/createList",
        contacts);

    public async Task<IEnumerable<int>> UpdateContactsAsync(IEnumerable<ContactModel> contacts) =>
      await _api.PostAsync<IEnumerable<int>>($"{V2_ROUTE}/contact/updateList", contacts);

    public async Task<IEnumerable<JobContactLinkModel>> UpdateJobContacts(
      IEnumerable<JobContactLinkModel> jobContactModelList) =>
      await _api.PostAsync<IEnumerable<JobContactLinkModel>>($"{V2_ROUTE}/jobContact/updateList",
        jobContactModelList);
  }
}
