/*
 * Keeps the local store of customers, contacts and job-contact links in step with the customer web
 * API. Local edits are saved with IsSynced cleared and then pushed by SendCustomers, which sends,
 * in order, updates to records that already have server ids, new customers, new contacts and
 * job-contact links, so that each step can use server ids set by an earlier one. SyncCustomers
 * pulls server changes since the last stored sync time, and PushObjectSyncChanged and
 * GetObjectSyncChanged refresh one customer by server id. Every API round trip runs while holding
 * one shared single-slot semaphore, so pulls and pushes never overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using VelraNia.FeatureFlags;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.WebApi;
using CustomerType = VelraNia.Mobile.Models.CustomerType;

namespace VelraNia.Mobile.Core.Customers
{
    /// <summary>
    /// Implements the customer service and the single-record sync hook, keyed by the server
    /// customer id, using the data access objects, mappers and API client passed to the
    /// constructor.
    /// </summary>
    public class CustomerService : ICustomerService, IPushObjectSyncChanged<int, int, Customer>
    {
        public CustomerService(
            ICustomerApi customerApi,
            IDomainMapper<Customer, CustomerModel> customerDomainMapper,
            IDomainMapper<Contact, ContactModel> contactDomainMapper,
            INetworkStatus networkStatus,
            IDataAccess<Customer> customerDataAccess,
            Func<User> getUser,
            IDataAccess<Contact> contactDataAccess,
            IDataAccess<JobContact> jobContactDataAccess,
            IDataAccess<Quote> quoteDataAccess,
            ISyncSettingsService syncSettingsService,
            IFeatureSet<Features> featureSet)
        {
            _customerDataAccess = customerDataAccess;
            _contactDataAccess = contactDataAccess;
            _jobContactDataAccess = jobContactDataAccess;
            _quoteDataAccess = quoteDataAccess;
            _customerDomainMapper = customerDomainMapper;
            _contactDomainMapper = contactDomainMapper;
            _syncSettingsService = syncSettingsService;
            // One slot: only one API sync section (pull, push or single-record fetch) can run at a
            // time across all methods of this instance.
            _customerApiSemaphore = new SemaphoreSlim(1, 1);

            _customerApi = customerApi;
            _networkStatus = networkStatus;
            _getUser = getUser;
            _featureSet = featureSet;
        }

        /// <summary>
        /// Returns whatever the customer data access yields for a query with no filter.
        /// </summary>
        public IEnumerable<Customer> GetAllCustomers() =>
            _customerDataAccess.Get();

        /// <summary>
        /// Sorted in memory by CustomerName on each call.
        /// </summary>
        public IEnumerable<Customer> GetAllSortedCustomers() =>
            GetAllCustomers().OrderBy(a => a.CustomerName);

        /// <summary>
        /// Looks up by the local key Id, not by the server ContactId.
        /// </summary>
        public Contact GetContactByLocalId(int id) =>
            _contactDataAccess.Find(_ => _.Id == id);

        /// <summary>
        /// Id is the local key; CustomerId is the server id, which stays null until SendCustomers
        /// gets it back from the add call.
        /// </summary>
        public Customer GetCustomerByLocalId(int id) => _customerDataAccess.Find(_ => _.Id == id);

        public Customer GetCustomerByServerId(int customerId) =>
            _customerDataAccess.Find(_ => _.CustomerId == customerId);

        /// <summary>
        /// Despite the name, this matches any contact whose server ContactId equals the argument.
        /// </summary>
        public Contact GetIndividualCustomerContact(int contactId) =>
            _contactDataAccess.Find(_ => _.ContactId == contactId);

        /// <summary>
        /// Returns false only for a null customer; otherwise true after the local insert, whatever
        /// the later push achieves.
        /// </summary>
        public async Task<bool> SaveCustomer(Customer customer)
        {
            if (customer == null)
                return false;

            return await Task.Run(async () =>
            {
                // Clearing the flag puts the customer into one of SendCustomers' queries: the
                // update batch if it has a server id, the add batch if not.
                customer.IsSynced = false;

                // Only some contacts are flagged for resend: for an individual the one whose local
                // Id equals IndividualContactId, for a business every primary contact. Other
                // contacts keep their current IsSynced value.
                if (customer.Type == CustomerType.Individual && !customer.Contacts.IsNullOrEmpty())
                {
                    if (customer.IndividualContactId.HasValue)
                    {
                        var individualContact = customer.Contacts.FirstOrDefault(a =>
                                                    customer.IndividualContactId == a.Id);

                        if (individualContact != null)
                            individualContact.IsSynced = false;
                    }
                }
                else if (customer.Type == CustomerType.Business && !customer.Contacts.IsNullOrEmpty())
                {
                    foreach (var contact in customer.Contacts)
                    {
                        if (contact.IsPrimary)
                            contact.IsSynced = false;
                    }
                }

                // The record is written before the push so that SendCustomers, which reads from
                // the store, sees the cleared flags.
                _customerDataAccess.Insert(customer);

                await SendCustomers();

                return true;
            });
        }

        /// <summary>
        /// The contact argument is not used; the customer is inserted as given and a push is
        /// started, and true is returned for any non-null customer.
        /// </summary>
        public async Task<bool> AddContactToCustomer(Customer customer, Contact contact)
        {
            if (customer == null)
                return false;

            return await Task.Run(async () =>
            {
                _customerDataAccess.Insert(customer);

                await SendCustomers();

                return true;
            });
        }

        /// <summary>
        /// Returns all links for the job, soft-deleted ones included, since IsDeleted is not
        /// filtered here.
        /// </summary>
        public IEnumerable<JobContact> GetJobContactByJobId(int jobId) =>
            _jobContactDataAccess
                .Get(_ => _.JobId == jobId).EmptyIfNull();

        /// <summary>
        /// Three outcomes: no link exists, so a new unsynced one is inserted; a soft-deleted link
        /// exists, so it is restored; a live link exists, so nothing changes, no push is made and
        /// false is returned.
        /// </summary>
        public Task<bool> AddJobContact(int contactId, int jobId)
        {
            return Task.Run(async () =>
            {
                // At most one row is expected per contact and job pair; only the first match is
                // considered.
                var existingJoinTable = _jobContactDataAccess
                    .Get(_ => _.ContactId == contactId && _.JobId == jobId)
                    .FirstOrDefault();

                if (existingJoinTable == null)
                {
                    var jobContact = new JobContact
                    {
                        JobId = jobId,
                        ContactId = contactId,
                        IsSynced = false,
                        IsDeleted = false
                    };
                    _jobContactDataAccess.Insert(jobContact);

                    await SendCustomers();
                    return true;
                }

                if (existingJoinTable.IsDeleted)
                {
                    existingJoinTable.IsDeleted = false;
                    _jobContactDataAccess.Update(existingJoinTable);

                    await SendCustomers();
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// 
        /// When adding an existing Job, we need to make sure all its corresponding JobContact joins are deleted.
        /// When we don't do this and send the Edit later with team and contacts, we end up with with the original JobContact data that we don't want.
        /// This is because the API that we are calling will simply add the data from our Edit without removing existing data.
        /// We are already removing the corresponding JobContacts from this phone (see JobDataAccess.DeleteAllIfNotAdded)
        /// but we dont remove the values in the Api, so we delete them from Sync, which will call the Api.
        /// This way, the Api will remove/delete them, and then will only add the new ones that we send next.
        /// Note: Team data may actually already be properly handled and removed since we send all team data anyway
        /// But for Contacts, we only send the ones selected, we do not send any unselected doesnt so there be no list of all available contacts.
        /// 
        /// </summary>
        /// <param name="contactId">Contact identifier.</param>
        /// <param name="jobId">Job identifier.</param>
        public Task<bool> DeleteJobContact(int contactId, int jobId)
        {
            // Soft delete: the row stays in the store marked IsDeleted and unsynced, so
            // SendCustomers sends it with IsLinked false and removes it locally only after the
            // server reports the link as unlinked.
            return Task.Run(async () =>
            {
                var existingTable = _jobContactDataAccess
                    .Get(_ => _.ContactId == contactId && _.JobId == jobId)
                    .FirstOrDefault();

                if(existingTable != null)
                {
                    existingTable.IsDeleted = true;
                    existingTable.IsSynced = false;

                    _jobContactDataAccess.Update(existingTable);

                    await SendCustomers();

                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Batch form of the soft delete: returns false for a null or empty id list or when no link
        /// for the job matches, otherwise marks every match and pushes once.
        /// </summary>
        public Task<bool> DeleteJobContacts(IEnumerable<int> contactIdList, int jobId)
        {
            return Task.Run(async () =>
            {
                if (contactIdList.IsNullOrEmpty())
                    return false;

                // Example: ids [3, 3, 7] become the set {3, 7}, so with job 12 the links (12,3)
                // and (12,7) are marked, and a listed id with no link is ignored.
                var contactIdHashSet = contactIdList.ToHashSet();

                var existingTableList = _jobContactDataAccess
                                            .Get(_ => _.JobId == jobId).EmptyIfNull().Where(a => contactIdHashSet.Contains(a.ContactId)).ToList();

                if (!existingTableList.IsNullOrEmpty())
                {
                    foreach (var existingTableListItem in existingTableList)
                    {
                        existingTableListItem.IsDeleted = true;
                        existingTableListItem.IsSynced = false;
                    }

                    _jobContactDataAccess.UpdateAll(existingTableList);

                    await SendCustomers();

                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Pulls server-side changes since the last successful pull and applies them to the local
        /// customer store; returns true only when the server package reports changes.
        /// </summary>
        public Task<bool> SyncCustomers() => Task.Run(
            async () =>
            {
                var returnValue = false;

                // Make sure we are connected to the internet before starting a sync. Cascades may occur 
                // otherwise and sync can never properly complete until internet is reconnected.
                if (!_networkStatus.GetInternetReachability())
                    return returnValue;

                // seems like we need to have actual user information figured out the app restarts
                // so we don't want to try and fetch any records with incomplete information
                // this is only an exact fix if we know the customer service is only called when we have
                // a legit user except for on app restart
                if (!(_getUser() is AuthenticatedUser))
                    return returnValue;

                // The semaphore is taken inside the try block so the finally clause releases it
                // whether the API call or a store write throws.
                try
                {
                    await _customerApiSemaphore.WaitAsync();

                    // The request carries the time stored at the end of the previous successful
                    // pull, so the server returns only newer changes.
                    var syncPackage = await _customerApi
                                            .GetCustomerSyncPackage(
                                                _syncSettingsService.GetSettings().LastSyncCustomers);

                    // A null package leaves the store and the stored sync time untouched, so the
                    // next pull asks again from the same point and the method returns false.
                    if (syncPackage != null)
                    {
                        if (!syncPackage.Inserts.IsNullOrEmpty())
                        {
                            // Server models become local entities through the mapper; inserts,
                            // updates and deletes are applied in that order.
                            var inserts =
                                syncPackage.Inserts.Select(a => _customerDomainMapper.MapToEntity(a));
                            _customerDataAccess.InsertAll(inserts);
                        }

                        if (!syncPackage.Updates.IsNullOrEmpty())
                        {
                            var updates =
                                syncPackage.Updates.Select(a => _customerDomainMapper.MapToEntity(a));
                            _customerDataAccess.UpdateAll(updates);
                        }

                        if (!syncPackage.Deletes.IsNullOrEmpty())
                        {
                            // Deletes are matched on the server CustomerId only; local customers
                            // that never received a server id cannot match and are never removed
                            // here.
                            var customerIdHashset =
                                syncPackage.Deletes.Select(a => a.CustomerId).ToHashSet();

                            var results =
                                _customerDataAccess
                                    .GetBase()
                                    .Where(a => a.CustomerId.HasValue &&
                                                customerIdHashset.Contains(a.CustomerId.Value))
                                    .ToList();

                            _customerDataAccess.DeleteAll(results);
                        }

                        // The sync time is taken after the package has been applied, using UTC so
                        // that it does not depend on the device's time zone.
                        var settings = _syncSettingsService.GetSettings();
                        settings.LastSyncCustomers = DateTime.UtcNow;

                        await _syncSettingsService.SaveSettingsAsync();

                        returnValue = syncPackage.HasChanges;

                        // Update any quotes that may not have been updated due to completion and verifying customer status 
                        // while offline at the time, but now will be given by the response in the variable syncPackage
                        // of type SyncPackage<CustomerModel>, which is what GetCustomerSyncPackage is returning
                        var quotesReadyForUpdate = _quoteDataAccess
                                                    .Get(_ => 
                                                            _.CustomerId != null
                                                            && _.LocalCustomerId == null).ToList();
                        if (!quotesReadyForUpdate.IsNullOrEmpty())
                            _quoteDataAccess.UpdateAll(quotesReadyForUpdate);
                    }
                }
                finally
                {
                    _customerApiSemaphore.ReleaseSafe();
                }
                return returnValue;
            });

        /// <summary>
        /// Pushes all locally changed customers, contacts and job-contact links; returns false when
        /// offline or when any API batch it sends comes back null or empty, and true otherwise.
        /// </summary>
        public async Task<bool> SendCustomers()
        {
            var returnValue = false;

            // The reachability check happens before the background task and before the semaphore,
            // so an offline call returns at once.
            if (!_networkStatus.GetInternetReachability())
                return returnValue;

            return await Task.Run(async () =>
            {
                // Starts optimistic; each empty server response below sets it false but the
                // remaining steps still run.
                returnValue = true;

                var customerUpdates = new List<Customer>();
                var contactUpdates = new List<Contact>();

                try
                {
                    await _customerApiSemaphore.WaitAsync();

                    // First step: customers that already have a server id and unsynced changes are
                    // sent as updates.
                    var customerSaves = _customerDataAccess.Get(
                                            _ =>
                                            _.IsSynced == false &&
                                            _.CustomerId != null).EmptyIfNull().ToList();

                    if (!customerSaves.IsNullOrEmpty())
                    {
                        // The server answers with the customer ids it accepted.
                        var serverCustomerSaveResults = await
                                                            _customerApi.UpdateCustomersAsync(
                                                                customerSaves
                                                                    .Select(_ =>
                                                                        _customerDomainMapper.MapToModel(_)));

                        // A null or empty answer counts as failure; an empty sequence is put in
                        // its place so the loop below can still run.
                        if (serverCustomerSaveResults.IsNullOrEmpty())
                        {
                            serverCustomerSaveResults = Enumerable.Empty<int>();
                            returnValue = false;
                        }

                        // Example: unsynced customers with server ids 10, 11 (DateDeleted set) and
                        // 12, server returns [10]. Customer 10 is marked synced; 11 is marked
                        // synced with DateDeleted cleared; 12 keeps IsSynced false and is sent
                        // again on the next push.
                        foreach (var customerSave in customerSaves)
                        {
                            if (serverCustomerSaveResults.Contains(customerSave.CustomerId.Value))
                            {
                                customerSave.IsSynced = true;
                                customerUpdates.Add(customerSave);
                            }
                            else if (customerSave.DateDeleted != null)
                            {
                                customerSave.IsSynced = true;
                                customerSave.DateDeleted = null;
                                customerUpdates.Add(customerSave);
                            }
                        }

                        if (!customerUpdates.IsNullOrEmpty())
                        {
                            _customerDataAccess.UpdateAll(customerUpdates);
                            // The list is reused later for the results of the customer add call,
                            // so it is emptied here.
                            customerUpdates = new List<Customer>();
                        }
                    }


                    // Second step: contacts that already have a server ContactId and unsynced
                    // changes are sent as updates.
                    var contactSaves = _contactDataAccess.Get(
                                            _ =>
                                            _.IsSynced == false &&
                                            _.ContactId != null).EmptyIfNull().ToList();

                    // Make sure we only sync Contact save calls that have a corresponding Customer
                    // with a ServerId. Adding new Contacts to an existing Customer locally will not
                    // be synced since this will registed as a new Contact on the WebApi. In the event
                    // that we cannot do this, we need to allow this record to pass through without being synced
                    if (!contactSaves.IsNullOrEmpty())
                    {
                        // In these models CustomerId holds the contact's local customer Id, which
                        // is why it is matched against the customer's Id below.
                        var localContactList = contactSaves
                                                .Select(a => _contactDomainMapper.MapToModel(a));

                        var postContacts = new List<ContactModel>();

                        var customerIdHashSet = localContactList
                                                    .Select(a => a.CustomerId)
                                                    .ToHashSet();

                        // Maps a local customer Id to its server CustomerId for the customers the
                        // pending contacts belong to.
                        var customerLocalIdServerIdDictionary = _customerDataAccess
                                                                    .Get()
                                                                        .Where(a => customerIdHashSet.Contains(a.Id))
                                                                            .EmptyIfNull()
                                                                                .ToDictionary(a => a.Id, a => a.CustomerId.Value);

                        if (!localContactList.IsNullOrEmpty())
                        {
                            foreach (var localContactListItem in localContactList)
                            {
                                var customerLocalId = localContactListItem.CustomerId;

                                // Contacts whose customer has no entry in the map are left out of
                                // the request and keep IsSynced false; contacts that are sent
                                // carry the server customer id in place of the local one.
                                if (customerLocalIdServerIdDictionary.TryGetValue(customerLocalId, out var customerServerId))
                                {
                                    localContactListItem.CustomerId = customerServerId;
                                    postContacts.Add(localContactListItem);
                                }
                            }
                        }

                        if (!postContacts.IsNullOrEmpty())
                        {
                            var serverContactSaveResults = await
                                                               _customerApi.UpdateContactsAsync(postContacts);

                            if (serverContactSaveResults.IsNullOrEmpty())
                            {
                                serverContactSaveResults = Enumerable.Empty<int>();
                                returnValue = false;
                            }

                            // Same acceptance rule as for customers: accepted ids are marked
                            // synced; rejected contacts with DateDeleted set are marked synced and
                            // their DateDeleted cleared; the rest stay pending.
                            foreach (var contactSave in contactSaves)
                            {
                                if (serverContactSaveResults.Contains(contactSave.ContactId.Value))
                                {
                                    contactSave.IsSynced = true;
                                    contactUpdates.Add(contactSave);
                                }
                                else if (contactSave.DateDeleted != null)
                                {
                                    contactSave.IsSynced = true;
                                    contactSave.DateDeleted = null;
                                    contactUpdates.Add(contactSave);
                                }
                            }

                            if (!contactUpdates.IsNullOrEmpty())
                            {
                                _contactDataAccess.UpdateAll(contactUpdates);
                                contactUpdates = new List<Contact>();
                            }

                        }
                    }

                    // Third step: customers without a server id that are not deleted are sent as
                    // new records; this runs after the update steps.
                    var customerAddSaves = _customerDataAccess.Get(
                                            _ =>
                                            _.IsSynced == false &&
                                            _.CustomerId == null &&
                                            _.DateDeleted == null).EmptyIfNull().ToList();

                    // We will only sync Customers after all the SaveAll calls have returned in case we have Contacts to sync
                    // The customer needs to be registered as added and given a ServerId before any subsequent Contact saves
                    // have a chance to occur. We could register this foreign key relationship by some means, but for this release
                    // we will just incoroporate this cascade logic.

                    if (!customerAddSaves.IsNullOrEmpty())
                    {
                        // The answer lists both added customers and their added contacts; each
                        // entry maps the local Id sent (RemoteId) to the new server id.
                        var serverCustomerAddResults = await
                                                           _customerApi.AddCustomersAsync(
                                                               customerAddSaves
                                                                   .Select(_ =>
                                                                       _customerDomainMapper.MapToModel(_)));

                        if (serverCustomerAddResults.IsNullOrEmpty())
                            returnValue = false;
                        else
                        {
                            // Entries with RecordLevel 0 are matched to customers and entries with
                            // RecordLevel 1 to contacts, both by local Id.
                            var customerAddServerResultsDictionary = serverCustomerAddResults
                                                                        .Where(a => a.RecordLevel == 0)
                                                                            .ToDictionary(a => a.RemoteId, a => a.ServerId);

                            var contactAddServerResultsDictionary = serverCustomerAddResults
                                                                        .Where(a => a.RecordLevel == 1)
                                                                            .ToDictionary(a => a.RemoteId, a => a.ServerId);

                            // Example: customer Id 5 with contact Id 8 and results (0, 5 → 301)
                            // and (1, 8 → 902): the customer gets CustomerId 301, the contact gets
                            // ContactId 902, and if 8 is the IndividualContactId,
                            // ServerIndividualContactId becomes 902.
                            foreach (var customerAddSave in customerAddSaves)
                            {
                                if (customerAddServerResultsDictionary.TryGetValue(customerAddSave.Id, out var serverId))
                                {
                                    customerAddSave.CustomerId = serverId;
                                    customerAddSave.IsSynced = true;

                                    if (customerAddSave.Type == CustomerType.Individual
                                        && customerAddSave.IndividualContactId.HasValue)
                                    {
                                        if (contactAddServerResultsDictionary
                                                .TryGetValue(
                                                customerAddSave.IndividualContactId.Value,
                                                out var individualContactServerId))
                                        {
                                            customerAddSave.ServerIndividualContactId = individualContactServerId;
                                        }
                                    }

                                    // Contacts reached through the customer's Contacts list get
                                    // their server id here; only the customers are passed to
                                    // UpdateAll below.
                                    if (!customerAddSave.Contacts.IsNullOrEmpty())
                                    {
                                        foreach (var contact in customerAddSave.Contacts)
                                        {
                                            if (contactAddServerResultsDictionary.TryGetValue(
                                                    contact.Id,
                                                    out var serverContactId))
                                            {
                                                contact.ContactId = serverContactId;
                                                contact.IsSynced = true;
                                            }
                                        }
                                    }

                                    // Customers missing from the answer are not added to the list
                                    // and stay unsynced, so the next push sends them as adds
                                    // again.
                                    customerUpdates.Add(customerAddSave);
                                }
                            }

                            if (!customerUpdates.IsNullOrEmpty())
                            {
                                _customerDataAccess.UpdateAll(customerUpdates);
                            }
                        }
                    }


                    // Second retry - Since there were so many issues about not assigning the ContactId based on the add results, this seems to be a upstream
                    // problem in a Job contains a Customer and its contacts, but the Job is synced before the contacts. Now that we assume a contact add could 
                    // fail, we need to handle it being possible that a second pass here does contain the ServerId and is trying to push them here.

                    var contactAddSaves = _contactDataAccess.Get(
                                            _ =>
                                            _.IsSynced == false &&
                                            _.ContactId == null && 
                                            _.DateDeleted == null).EmptyIfNull().ToList();



                    if (!contactAddSaves.IsNullOrEmpty())
                    {
                        var contactModelList = contactAddSaves
                                                .Select(a => _contactDomainMapper.MapToModel(a));

                        var postContacts = new List<ContactModel>();

                        var customerIdHashSet = contactModelList
                                                    .Select(a => a.CustomerId)
                                                    .ToHashSet();

                        // Only customers that already hold a server id go into this map, so
                        // contacts of customers not yet added are skipped and keep IsSynced false
                        // until a later push.
                        var customersDictionary = _customerDataAccess
                                                    .Get(_ => _.CustomerId != null)
                                                        .Where(a => customerIdHashSet.Contains(a.Id))
                                                            .EmptyIfNull()
                                                                .ToDictionary(a => a.Id, a => a.CustomerId.Value);

                        if (!contactModelList.IsNullOrEmpty())
                        {
                            foreach (var contactModelListItem in contactModelList)
                            {
                                var customerLocalId = contactModelListItem.CustomerId;

                                if (customersDictionary.TryGetValue(customerLocalId, out var customerServerId))
                                {
                                    contactModelListItem.CustomerId = customerServerId;
                                    postContacts.Add(contactModelListItem);
                                }
                            }
                        }

                        if (!postContacts.IsNullOrEmpty())
                        {
                            var serverContactAddResults = await
                                                               _customerApi.AddContactsAsync(postContacts);

                            if (serverContactAddResults.IsNullOrEmpty())
                                returnValue = false;
                            else
                            {
                                // Every entry in this answer is treated as a contact result, keyed
                                // by the contact's local Id.
                                var contactAddServerResultsDictionary = serverContactAddResults
                                                                               .ToDictionary(a => a.RemoteId, a => a.ServerId);

                                // Contacts missing from the answer stay unsynced and without a
                                // server id, so they are sent again on the next push.
                                foreach (var contactAddSave in contactAddSaves)
                                {
                                    if (contactAddServerResultsDictionary
                                            .TryGetValue(contactAddSave.Id, out var serverId))
                                    {
                                        contactAddSave.ContactId = serverId;
                                        contactAddSave.IsSynced = true;
                                        contactUpdates.Add(contactAddSave);
                                    }
                                }

                                if (!contactUpdates.IsNullOrEmpty())
                                {
                                    _contactDataAccess.UpdateAll(contactUpdates);
                                }
                            }
                        }
                    }


                    /////////////////////         START HANDLE A JOB         /////////////////////

                    var jobContacts = _jobContactDataAccess
                                        .Get(_ => _.IsSynced == false)
                                            .EmptyIfNull()
                                                .ToList();

                    if (!jobContacts.IsNullOrEmpty())
                    {
                        var contactIdHashSet = jobContacts.Select(a => a.ContactId).ToHashSet();

                        // Maps a local contact Id to its server ContactId; links whose contact has
                        // no server id yet are not sent and stay unsynced.
                        var contactIdLocalToServerDictionary = _contactDataAccess
                                                                    .Get()
                                                                        .Where(a =>contactIdHashSet.Contains(a.Id) && a.ContactId != null)
                                                                            .ToDictionary(a => a.Id, a => a.ContactId.Value);

                        // Each link is sent with its contact's server id and IsLinked false for
                        // soft-deleted rows, which asks the server to remove that link; JobId is
                        // sent as stored.
                        var jobContactList = jobContacts
                                                .Where(a => contactIdLocalToServerDictionary.ContainsKey(a.ContactId))
                                                    .Select(a => new JobContactLinkModel
                                                    {
                                                        JobId = a.JobId,
                                                        ContactId = contactIdLocalToServerDictionary[a.ContactId],
                                                        IsLinked = !a.IsDeleted
                                                    })
                                                    .ToList();

                        if (!jobContactList.IsNullOrEmpty())
                        {
                            var posts = await _customerApi.UpdateJobContacts(jobContactList);
                            if (!posts.IsNullOrEmpty())
                            {
                                var postsList = posts.EmptyIfNull().ToList();
                                var deleteLinksList = new List<JobContactLinkModel>();
                                var updateLinksList = new List<JobContactLinkModel>();
                                // The local-to-server map inverted, to translate the server ids in
                                // the answer back to local contact Ids.
                                var localDictionary = contactIdLocalToServerDictionary.ToDictionary(a => a.Value, a => a.Key);

                                // Answer entries whose contact id cannot be translated are
                                // ignored; the rest are split by IsLinked into removals and
                                // confirmations.
                                foreach (var postsListItem in postsList)
                                {
                                    if (localDictionary.TryGetValue(postsListItem.ContactId, out var localContactId))
                                    {
                                        postsListItem.ContactId = localContactId;

                                        if (!postsListItem.IsLinked)
                                            deleteLinksList.Add(postsListItem);
                                        else
                                            updateLinksList.Add(postsListItem);
                                    }
                                }

                                if (!deleteLinksList.IsNullOrEmpty())
                                {
                                    // A local row is removed only when it is soft-deleted and the
                                    // server reports the same job and contact as unlinked; a row
                                    // restored meanwhile is kept.
                                    var remove = jobContacts
                                                    .Where(_ => _.IsDeleted &&
                                                        deleteLinksList.FirstOrDefault(jclm =>
                                                            jclm.JobId == _.JobId
                                                            && jclm.ContactId == _.ContactId) != null).ToList();

                                    if (!remove.IsNullOrEmpty())
                                        _jobContactDataAccess.DeleteAll(remove);
                                }

                                if (!updateLinksList.IsNullOrEmpty())
                                {
                                    // Live rows the server reports as linked are marked synced;
                                    // rows the server did not return stay unsynced and are sent
                                    // again next time.
                                    var updates = jobContacts
                                                    .Where(_ => !_.IsDeleted &&
                                                        updateLinksList.FirstOrDefault(jclm =>
                                                            jclm.JobId == _.JobId
                                                            && jclm.ContactId == _.ContactId) != null).ToList();

                                    if (!updates.IsNullOrEmpty())
                                    {
                                        foreach (var item in updates)
                                        {
                                            item.IsSynced = true;
                                        }

                                        _jobContactDataAccess.UpdateAll(updates);
                                    }
                                }
                            }
                        }
                    }

                }
                finally
                {
                    _customerApiSemaphore.ReleaseSafe();
                }
                return returnValue;
            });
        }

        /// <summary>
        /// Returns contacts whose local Id is in the list; a null or empty list gives an empty
        /// sequence without touching the store.
        /// </summary>
        public Task<IEnumerable<Contact>> GetContactsByIdList(IEnumerable<int> idList)
        {
            return Task.Run(() =>
            {
                if (idList.IsNullOrEmpty())
                    return Enumerable.Empty<Contact>();

                var idHashSet = idList.ToHashSet();

                // The filter is lazy and is evaluated when the caller enumerates the result, not
                // inside this task.
                return _contactDataAccess.Get()
                                .EmptyIfNull()
                                    .Where(a =>
                                            idHashSet
                                                .Contains(a.Id));
            });
        }

        /// <summary>
        /// Same as GetContactsByIdList but for customers, matched by local Id and returned as a
        /// lazy filter.
        /// </summary>
        public Task<IEnumerable<Customer>> GetCustomersByIdList(IEnumerable<int> idList)
        {
            return Task.Run(() =>
            {
                if (idList.IsNullOrEmpty())
                    return Enumerable.Empty<Customer>();

                var idHashSet = idList.ToHashSet();

                return _customerDataAccess.Get()
                    .EmptyIfNull()
                        .Where(a =>
                                idHashSet
                                    .Contains(a.Id));
            });
        }

        /// <summary>
        /// Refreshes one customer from the server by its server id and returns true only when a
        /// server record was stored locally.
        /// </summary>
        public async Task<bool> PushObjectSyncChanged(int customerId)
        {
            var returnValue = false;
            // The local record is read before any network call; it decides between update and
            // insert and is the record flagged when the fetch cannot be made.
            var localCustomer = _customerDataAccess.Find(_ => _.CustomerId == customerId);

            //When connected to the internet, get the updated record from the Api:
            if (_networkStatus.GetInternetReachability())
            {
                // Make sure the Customer RealTimeSync feature is enabled before running
                if (!_featureSet.IsEnabled(Features.CustomerRealTimeSync))
                    return returnValue;

                try
                {
                    await _customerApiSemaphore.WaitAsync();

                    var serverRecord = await _customerApi.GetCustomerAsync(customerId);

                    if (serverRecord != null)
                    {
                        //Dispatch the updated record locally:
                        var convertedRecord = _customerDomainMapper.MapToEntity(serverRecord);

                        // The mapped server record is written as an update when a local copy was
                        // found by server id, otherwise as a new insert.
                        if (localCustomer != null)
                            _customerDataAccess.Update(convertedRecord);
                        else
                            _customerDataAccess.Insert(convertedRecord);

                        returnValue = true;
                    }
                    else
                    {
                        // If the record could not be fetched, register that this record needs an update which will trigger
                        // the next time we are connected, which would be on app startup at least.
                        if (localCustomer != null)
                        {
                            localCustomer.RecordUpdated = true;
                            _customerDataAccess.Update(localCustomer);
                        }
                    }
                }
                finally
                {
                    _customerApiSemaphore.ReleaseSafe();
                }
            }
            else
            {
                // If not connected to the internet, register that this record needs an update which will trigger
                // the next time we are connected, which would be on app startup at least.
                if (localCustomer != null)
                {
                    localCustomer.RecordUpdated = true;
                    _customerDataAccess.Update(localCustomer);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the local customer for a server id, refetched from the server first when it is
        /// flagged RecordUpdated; returns null when no local copy exists or a flagged record cannot
        /// be refetched.
        /// </summary>
        public async Task<Customer> GetObjectSyncChanged(int customerId)
        {
            Customer returnValue = null;
            var localCustomer = _customerDataAccess.Find(_ => _.CustomerId == customerId);

            if (localCustomer != null && localCustomer.CustomerId.HasValue)
            {
                //When connected to the internet, get the updated record from the Api:
                if (localCustomer.RecordUpdated)
                {
                    // A flagged record is never returned stale: offline, with the feature
                    // disabled, or with a null server answer the result is null.
                    if (!_networkStatus.GetInternetReachability())
                        return returnValue;

                    // Make sure the Customer RealTimeSync feature is enabled before running
                    if (!_featureSet.IsEnabled(Features.CustomerRealTimeSync))
                        return null;

                    try
                    {
                        await _customerApiSemaphore.WaitAsync();

                        var serverRecord = await _customerApi.GetCustomerAsync(localCustomer.CustomerId.Value);

                        if (serverRecord != null)
                        {
                            //Dispatch the updated record locally:
                            var convertedRecord = _customerDomainMapper.MapToEntity(serverRecord);
                            // The record is read back from the store after the update, so the
                            // caller gets the stored entity rather than the freshly mapped one.
                            _customerDataAccess.Update(convertedRecord);

                            returnValue = _customerDataAccess
                                .Find(_ => _.CustomerId == customerId);
                        }
                    }
                    finally
                    {
                        _customerApiSemaphore.ReleaseSafe();
                    }
                }
                else
                    returnValue = localCustomer;
            }

            return returnValue;
        }

        #region Dependencies

        /// <summary>
        /// Local customer store; Id is the local key and CustomerId the nullable server id.
        /// </summary>
        private IDataAccess<Customer> _customerDataAccess;

        private IDataAccess<Contact> _contactDataAccess;

        /// <summary>
        /// Local job-to-contact link rows, which SendCustomers sends and then confirms or removes.
        /// </summary>
        private IDataAccess<JobContact> _jobContactDataAccess;

        /// <summary>
        /// Used only to re-save quotes after a customer pull.
        /// </summary>
        private IDataAccess<Quote> _quoteDataAccess;

        private IDomainMapper<Customer, CustomerModel> _customerDomainMapper;

        private IDomainMapper<Contact, ContactModel> _contactDomainMapper;

        /// <summary>
        /// Holds LastSyncCustomers, the point from which SyncCustomers asks for changes.
        /// </summary>
        private ISyncSettingsService _syncSettingsService;

        private readonly SemaphoreSlim _customerApiSemaphore;
        private readonly ICustomerApi _customerApi;
        private readonly INetworkStatus _networkStatus;
        /// <summary>
        /// Called at each pull to check that the current user is an AuthenticatedUser.
        /// </summary>
        private readonly Func<User> _getUser;
        /// <summary>
        /// Gates the single-record refresh methods on the CustomerRealTimeSync feature.
        /// </summary>
        private readonly IFeatureSet<Features> _featureSet;

        #endregion Dependencies
    }
}
