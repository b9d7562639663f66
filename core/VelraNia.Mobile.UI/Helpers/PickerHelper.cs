/*
 * Builds the item lists that the app's pickers and job/customer search screens show, drawing jobs,
 * customers, tasks, employees, quotes, contacts and invoices from the injected services. Most
 * public methods first read the current user through the injected delegate and return an empty
 * sequence when that user is not authenticated; some of them also report a handled exception.
 * Records are mostly filtered to undeleted ones, and jobs, customers and tasks also to active
 * ones. Each record is tagged with a section type that groups it. Customers get a display name
 * resolved through the shared contact-dictionary helper. Where the employee's permissions allow,
 * one extra trailing item is appended for adding jobs or customers.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Domains;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.AppSettings;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Invoices;
using VelraNia.Mobile.UI.JobAndCustomerSearch;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.Pickers.EmployeePicker;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.UI.TimeTracking.Quotes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Reactive.Linq;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Extensions;


namespace VelraNia.Mobile.UI.Helpers
{
    public class PickerHelper : IPickerHelper
    {
        /// <summary>
        /// Count requested from the recent-activity service for each of the recent-jobs and
        /// recent-customers lists in GetRecentJobsAndCustomers. If the service honours the count,
        /// that list holds at most three jobs and three customers plus the optional button item.
        /// </summary>
        private const int MaxJobCustomerSearchItems = 3;
        private readonly IDataAccess<Job> _jobDataAccess;
        private readonly ICustomerService _customerService;
        private readonly IJobService _jobService;
        private readonly IJobHelper _jobHelper;
        private readonly ITaskService _taskService;
        private readonly IRecentActivityService _recentActivityService;
        private readonly ISettingsService _settingsService;
        private readonly IReportingService _reportingService;
        /// <summary>
        /// A delegate invoked at the start of each call rather than a stored user, so every method
        /// sees whoever is signed in at that moment, including the authentication flag and the
        /// EmployeeId used for lookups.
        /// </summary>
        private readonly Func<User> _getUser;
        private readonly IEmployeeService _employeeService;
        private readonly IQuoteService _quoteService;
        private readonly IInvoiceService _invoiceService;

        public PickerHelper(
            IDataAccess<Job> jobDataAccess,
            ICustomerService customerService,
            IJobService jobService,
            IJobHelper jobHelper,
            ITaskService taskService,
            IRecentActivityService recentActivityService,
            ISettingsService settingsService,
            IReportingService reportingService,
            Func<User> getUser,
            IEmployeeService employeeService,
            IQuoteService quoteService,
            IInvoiceService invoiceService)
        {
            _jobDataAccess = jobDataAccess;
            _customerService = customerService;
            _jobService = jobService;
            _jobHelper = jobHelper;
            _taskService = taskService;
            _recentActivityService = recentActivityService;
            _settingsService = settingsService;
            _reportingService = reportingService;
            _getUser = getUser;
            _employeeService = employeeService;
            _quoteService = quoteService;
            _invoiceService = invoiceService;
        }

        #region Jobs & Customers
        /// <summary>
        /// Returns the full search list: active jobs for the current employee, then all active
        /// customers, then optionally one button item. When the user is not authenticated, an
        /// exception object is created only to be reported, and an empty sequence is returned
        /// instead of throwing.
        /// </summary>
        public async Task<IEnumerable<JobCustomerSearchItem>> GetJobsAndCustomersForSearch()
        {
            var items = Enumerable.Empty<JobCustomerSearchItem>();

            var user = _getUser();
            if (!user.IsAuthenticated)
            {
                var exception = new Exception("User is not authenticated");
                _reportingService.HandledException(exception);

                return items;
            }

            // The lookups run inside Task.Run, but the job filtering and both projections are
            // deferred LINQ. They execute when the caller enumerates the result, not here; only
            // allCustomers and the contact dictionary are materialized inside.
            return await Task.Run(async () =>
            {
                // GetSortedJobsForEmployee returns a pair, and only its first element is used
                // here, the same element GetJobItems takes as allList.
                var allJobs = (await _jobService.GetSortedJobsForEmployee(user.EmployeeId)).Item1;
                var allCustomers = _customerService.GetAllSortedCustomers().EmptyIfNull().Where(a => a.IsActive && !a.DateDeleted.HasValue).ToList();

                // Built once before the projection, so each Individual customer's name is a
                // dictionary lookup rather than a service call per customer.
                var contactsDictionary = await GetContactDictionary(allCustomers);

                items = allJobs.EmptyIfNull()
                    .Where(a => a.IsActive && !a.DateDeleted.HasValue)
                    .Select(a => new JobCustomerSearchItem(a, PickerSectionType.Jobs))
                    .Concat(
                        allCustomers.Select(a =>
                        {
                            // Display-name rule: start from BusinessName, or an empty string when
                            // that is null. An Individual customer whose IndividualContactId is
                            // found in the dictionary shows that contact's FullName instead. For
                            // example, an Individual customer with contact id 12 shows contact
                            // 12's FullName; if contact 12 was not returned, it falls back to
                            // BusinessName.
                            var customerDisplay = a.BusinessName ?? string.Empty;
                            if (a.Type == CustomerType.Individual && a.IndividualContactId.HasValue
                                && contactsDictionary.TryGetValue(a.IndividualContactId.Value, out var contact))
                            {
                                customerDisplay = contact.FullName;
                            }
                            return new JobCustomerSearchItem(a,
                            customerDisplay,
                            PickerSectionType.Customers);
                        }));

                // The employee record is fetched for its permissions. The button item is added
                // only if at least one add permission is held, and each flag on it mirrors one
                // permission. An employee with EditCustomers but not MobileJobAdd therefore gets a
                // button item with only the add-customer flag set.
                var currentUser = await _employeeService.GetEmployeeAsync(user.EmployeeId);
                if (currentUser.Permissions.MobileJobAdd || currentUser.Permissions.EditCustomers)
                {
                    items = items.Concat(
                    new[]
                    {
                        new JobCustomerSearchItem(
                            PickerSectionType.None,
                            PickerDataItemType.Button) {
                            ShowAddCustomerButton = currentUser.Permissions.EditCustomers,
                            ShowAddJobButton = currentUser.Permissions.MobileJobAdd
                        }
                    });
                }

                return items;
            });
        }
        #endregion

        #region Customers
        /// <summary>
        /// Builds the customer picker list. With groupCustomers true, recently viewed customers
        /// come first under RecentlyViewed and every active customer follows under All, so a recent
        /// customer can appear in both sections. With false, only the flat list with section None
        /// is returned.
        /// </summary>
        public async Task<IEnumerable<CustomerPickerItem>> GetCustomerItems(bool groupCustomers, PickerType pickerType)
        {
            var user = _getUser();
            if (!user.IsAuthenticated)
            {
                return Enumerable.Empty<CustomerPickerItem>();
            }

            // Fetched before Task.Run because its permissions decide, after the list is built,
            // whether the trailing item is appended.
            var employee = await _employeeService.GetEmployeeAsync(user.EmployeeId);

            return await Task.Run(async () =>
            {
                var recentCustomers = Enumerable.Empty<CustomerPickerItem>();

                if (groupCustomers)
                {
                    recentCustomers = await GetRecentCustomers(pickerType);
                }

                var allCustomers = _customerService.GetAllSortedCustomers().EmptyIfNull().Where(a => a.IsActive && !a.DateDeleted.HasValue).ToList();

                var contactsDictionary = await GetContactDictionary(allCustomers);

                var allCustomeritem = recentCustomers
                    .Concat(allCustomers
                        .Select(a =>
                        {
                            var customerDisplay = a.BusinessName ?? string.Empty;
                            if (a.Type == CustomerType.Individual && a.IndividualContactId.HasValue
                                && contactsDictionary.TryGetValue(a.IndividualContactId.Value, out var contact))
                            {
                                customerDisplay = contact.FullName;
                            }
                            return new CustomerPickerItem(a,
                            customerDisplay,
                            groupCustomers ? PickerSectionType.All : PickerSectionType.None,
                            pickerType);
                        }));

                // Only the CustomerSearch picker, and only when the employee has EditCustomers,
                // gets one extra item. That item is constructed from a section type alone and
                // appended after all customers.
                if (pickerType == PickerType.CustomerSearch && employee.Permissions.EditCustomers)
                {
                    return allCustomeritem
                        .Concat(
                        new[]
                        {
                        new CustomerPickerItem(PickerSectionType.None)
                        });
                }
                else
                {
                    return allCustomeritem;
                }
            });
        }

        /// <summary>
        /// Returns recently viewed customers, up to the RecentItems count from the sorting
        /// settings, in the order in which the recent-activity service gave their ids. A null or
        /// empty id list yields an empty sequence without calling the customer service.
        /// </summary>
        public async Task<IEnumerable<CustomerPickerItem>> GetRecentCustomers(PickerType pickerType)
        {
            return await Task.Run(async () =>
            {
                var viewedCustomerIdList = (await _recentActivityService.GetRecentlyViewed(RecentActivityAssociationType.Customer, _settingsService.SortingSetting.RecentItems)).EmptyIfNull();

                var returnItems = Enumerable.Empty<CustomerPickerItem>();

                if (!viewedCustomerIdList.IsNullOrEmpty())
                {
                    // Copied to a list so that IndexOf can restore the recency order. With viewed
                    // ids [42, 7, 19], customer 7 sorts at index 1, giving 42, 7, 19 whatever
                    // order GetCustomersByIdList returns them in. Inactive or deleted customers
                    // drop out without changing the relative order of the rest.
                    var customerIdList = viewedCustomerIdList.ToList();

                    var customerList = (await (_customerService.GetCustomersByIdList(viewedCustomerIdList)))
                        .Where(a => a.IsActive && !a.DateDeleted.HasValue)
                        .OrderBy(a => customerIdList.IndexOf(a.Id))
                        .ToList();

                    var contactsDictionary = await GetContactDictionary(customerList);

                    returnItems = customerList
                        .Select(a =>
                        {
                            var customerDisplay = a.BusinessName ?? string.Empty;
                            if (a.Type == CustomerType.Individual && a.IndividualContactId.HasValue
                                && contactsDictionary.TryGetValue(a.IndividualContactId.Value, out var contact))
                            {
                                customerDisplay = contact.FullName;
                            }
                            return new CustomerPickerItem(a,
                            customerDisplay,
                            PickerSectionType.RecentlyViewed,
                            pickerType);
                        });
                }

                return returnItems;
            });
        }

        /// <summary>
        /// Builds the short recent list for search: recently viewed jobs first, then recently
        /// viewed customers, each in recency order, then the optional button item under the same
        /// permission rule as GetJobsAndCustomersForSearch. Unlike the full search, this method
        /// returns an empty list for an unauthenticated user without reporting anything.
        /// </summary>
        public async Task<List<JobCustomerSearchItem>> GetRecentJobsAndCustomers()
        {
            var user = _getUser();
            if (!user.IsAuthenticated)
            {
                return new List<JobCustomerSearchItem>();
            }

            return await Task.Run(async () =>
            {
                var viewedJobIdList = (await _recentActivityService.GetRecentlyViewed(RecentActivityAssociationType.Job, MaxJobCustomerSearchItems)).EmptyIfNull();
                var viewedCustomerIdList = (await _recentActivityService.GetRecentlyViewed(RecentActivityAssociationType.Customer, MaxJobCustomerSearchItems)).EmptyIfNull();

                var returnItems = new List<JobCustomerSearchItem>();

                if (!viewedJobIdList.IsNullOrEmpty())
                {
                    // The hash set serves the Contains test inside the data-access filter, while
                    // the list keeps the recency order for IndexOf in the OrderBy below.
                    var jobIdHashSet = viewedJobIdList.ToHashSet();
                    var jobIdList = viewedJobIdList.ToList();

                    var jobList = _jobDataAccess.Get(_ => jobIdHashSet.Contains(_.JobId))
                        .Where(a => a.IsActive && !a.DateDeleted.HasValue)
                        .OrderBy(a => jobIdList.IndexOf(a.JobId));

                    // AddRange enumerates the ordered query at once, so the job lookup and sorting
                    // happen inside Task.Run, before any customers are appended.
                    returnItems.AddRange(jobList.Select(job => new JobCustomerSearchItem(
                        job,
                        PickerSectionType.RecentlyViewed)));
                }

                if (!viewedCustomerIdList.IsNullOrEmpty())
                {
                    var customerIdList = viewedCustomerIdList.ToList();

                    var customerList = (await (_customerService.GetCustomersByIdList(viewedCustomerIdList)))
                        .Where(a => a.IsActive && !a.DateDeleted.HasValue)
                        .OrderBy(a => customerIdList.IndexOf(a.Id))
                        .ToList();

                    var contactsDictionary = await GetContactDictionary(customerList);

                    // Items are added straight into the shared returnItems list after the jobs,
                    // using the same display-name rule as the other customer lists.
                    foreach (var customer in customerList)
                    {
                        var customerDisplay = customer.BusinessName ?? string.Empty;
                        if (customer.Type == CustomerType.Individual && customer.IndividualContactId.HasValue
                            && contactsDictionary.TryGetValue(customer.IndividualContactId.Value, out var contact))
                        {
                            customerDisplay = contact.FullName;
                        }
                        returnItems.Add(new JobCustomerSearchItem(customer, customerDisplay, PickerSectionType.RecentlyViewed));
                    }
                }

                var currentUser = await _employeeService.GetEmployeeAsync(user.EmployeeId);
                if (currentUser.Permissions.MobileJobAdd || currentUser.Permissions.EditCustomers)
                {
                    returnItems.Add(new JobCustomerSearchItem(
                        PickerSectionType.None,
                        PickerDataItemType.Button)
                    {
                        ShowAddCustomerButton = currentUser.Permissions.EditCustomers,
                        ShowAddJobButton = currentUser.Permissions.MobileJobAdd
                    });
                }

                return returnItems;
            });
        }
        #endregion

        #region Jobs
        /// <summary>
        /// Builds the job picker list for the current employee. Grouped mode takes the nearby,
        /// recently used and all-job lists from the job helper and concatenates them in that order
        /// with matching section types. Flat mode takes the first list of the service's sorted
        /// pair, with section None. Both modes keep only active, undeleted jobs. For the JobSearch
        /// picker, when the employee has MobileJobAdd, both also append one item built from a
        /// section type alone.
        /// </summary>
        public async Task<IEnumerable<JobPickerItem>> GetJobItems(bool groupJobs, PickerType pickerType)
        {
            var user = _getUser();
            if (!user.IsAuthenticated)
            {
                return Enumerable.Empty<JobPickerItem>();
            }

            var employee = await _employeeService.GetEmployeeAsync(user.EmployeeId);

            if (groupJobs)
            {
                var groupJobResponse = await _jobHelper.GetGroupedJobsForEmployee();

                // Each of the three source lists passes through EmptyIfNull, so a null group
                // contributes nothing instead of stopping the concatenation.
                var allJobItems = groupJobResponse.NearbyList
                    .EmptyIfNull()
                    .Where(a => a.IsActive && !a.DateDeleted.HasValue)
                    .Select(job => new JobPickerItem(job, PickerSectionType.Nearby, pickerType))
                    .Concat(groupJobResponse.RecentlyUsedList
                        .EmptyIfNull()
                        .Where(a => a.IsActive && !a.DateDeleted.HasValue)
                        .Select(job => new JobPickerItem(job, PickerSectionType.RecentlyUsed, pickerType))
                    .Concat(groupJobResponse.AllList
                        .EmptyIfNull()
                        .Where(a => a.IsActive && !a.DateDeleted.HasValue)
                        .Select(job => new JobPickerItem(job, PickerSectionType.All, pickerType))));

                if (pickerType == PickerType.JobSearch && employee.Permissions.MobileJobAdd)
                {
                    return allJobItems
                        .Concat(
                        new[]
                        {
                                new JobPickerItem(PickerSectionType.None)
                        });
                }
                else
                {
                    return allJobItems;
                }
            }
            else
            {
                // The job helper is used only on the grouped path. Here the service call is
                // wrapped in Task.Run, and the second element of the pair is discarded.
                var (allList, _) = await Task.Run(async () => await _jobService.GetSortedJobsForEmployee(user.EmployeeId));

                var jobItems = allList
                    .Where(a => a.IsActive && !a.DateDeleted.HasValue)
                    .Select(job => new JobPickerItem(job, PickerSectionType.None, pickerType));

                if (pickerType == PickerType.JobSearch && employee.Permissions.MobileJobAdd)
                {
                    return jobItems
                        .Concat(
                        new[]
                        {
                                new JobPickerItem(PickerSectionType.None)
                        });
                }
                else
                {
                    return jobItems;
                }
            }
        }
        #endregion

        #region Tasks
        /// <summary>
        /// Builds the task picker for a job from the service's pair of all tasks and recently used
        /// tasks for this employee and job. Grouped mode lists the recently used tasks as given
        /// under RecentlyUsed, then active, undeleted tasks under All. Flat mode returns only the
        /// filtered full list under None.
        /// </summary>
        public async Task<IEnumerable<TaskPickerItem>> GetTaskItems(Job job, bool groupTasks)
        {
            var user = _getUser();
            if (!user.IsAuthenticated)
            {
                return Enumerable.Empty<TaskPickerItem>();
            }

            var (allList, recentlyUsedList) = await Task.Run(async () => await _taskService.GetSortedTasksForEmployeeAndJob(user.EmployeeId, job));

            if (groupTasks)
            {
                return recentlyUsedList.EmptyIfNull()
                        .Select(task => new TaskPickerItem(task, PickerSectionType.RecentlyUsed))
                        .Concat(
                            allList
                                .EmptyIfNull()
                                .Where(a => a.IsActive && !a.DateDeleted.HasValue)
                                .Select(task => new TaskPickerItem(task, PickerSectionType.All)));
            }
            else
            {
                return allList.Where(a => a.IsActive && !a.DateDeleted.HasValue)
                        .Select(task => new TaskPickerItem(task, PickerSectionType.None));
            }
        }
        #endregion

        #region Employees
        /// <summary>
        /// Returns the employees managed by the current user, sorted by FullName. When
        /// requireCurrentUser is true and the current user's EmployeeId is not among them, the
        /// service's User record is appended before sorting, so it lands in alphabetical position
        /// rather than at the end.
        /// </summary>
        public async Task<IEnumerable<EmployeePickerItem>> GetEmployees(bool requireCurrentUser = false)
        {
            var user = _getUser();
            if (!user.IsAuthenticated)
            {
                return Enumerable.Empty<EmployeePickerItem>();
            }

            var results = await _employeeService.GetManagedEmployeesAsync();

            if (requireCurrentUser)
            {
                // If the EmployeeId is already present, nothing is appended, so this step never
                // adds a second entry for the current user.
                if (!results.EmptyIfNull().Select(a => a.EmployeeId).ToHashSet().Contains(user.EmployeeId))
                {
                    results = results.Append(_employeeService.User);
                }
            }

            return results.EmptyIfNull()
                .OrderBy(a => a.FullName)
                .Select(a => new EmployeePickerItem(a, PickerSectionType.None));
        }
        #endregion

        #region Quotes
        /// <summary>
        /// Returns the quotes of a job or a customer with deleted ones removed, newest DateCreated
        /// first. For those two types associationId must have a value, because Value is read
        /// directly. Equipment, Note and any other type leave the sequence empty.
        /// </summary>
        public async Task<IEnumerable<QuotePickerItem>> GetQuoteItems(CommentAssociationType associationType, int? associationId, Guid? associationGuid)
        {
            var items = Enumerable.Empty<QuotePickerItem>();
            if (!_getUser().IsAuthenticated)
            {
                var exception = new Exception("User is not authenticated");
                _reportingService.HandledException(exception);

                return items;
            }

            return await Task.Run(async () =>
            {
                switch (associationType)
                {
                    case CommentAssociationType.Job:
                        items = (await _quoteService.GetQuotesByJobIdAsync(associationId.Value))
                            .EmptyIfNull()
                            .Where(a => !a.DateDeleted.HasValue)
                            .OrderByDescending(a => a.DateCreated)
                            .Select(a => new QuotePickerItem(a, false));
                        break;
                    case CommentAssociationType.Customer:
                        items = (await _quoteService.GetQuotesByCustomerIdAsync(associationId.Value))
                            .EmptyIfNull()
                            .Where(a => !a.DateDeleted.HasValue)
                            .OrderByDescending(a => a.DateCreated)
                            .Select(a => new QuotePickerItem(a, false));
                        break;
                    case CommentAssociationType.Equipment:
                        break;
                    case CommentAssociationType.Note:
                        break;
                    default:
                        break;
                }

                return items;
            });
        }
        #endregion

        #region Contacts
        /// <summary>
        /// Returns the contacts of a job or a customer as picker items: primary contacts first in
        /// their source order, then the rest sorted by FirstName. For example, contacts Zoe, Amy
        /// (primary) and Bob give Amy, Bob, Zoe. Other association types give an empty sequence.
        /// </summary>
        public async Task<IEnumerable<ContactPickerItem>> GetContactItems(CommentAssociationType associationType, int? associationId, Guid? associationGuid)
        {
            return await Task.Run(async () =>
            {
                var items = Enumerable.Empty<Contact>();

                switch (associationType)
                {
                    case CommentAssociationType.Job:
                        // The job's customer is filled in before its contacts are read. Only
                        // contacts whose JobIds include this job and that are not deleted are
                        // kept, so the customer's other contacts are left out.
                        var result = _jobService.GetJob(associationId.Value);
                        _jobService.FillCustomer(result);
                        if (result?.Customer != null && !result.Customer.Contacts.IsNullOrEmpty())
                        {
                            items = result.Customer.Contacts.Where(a => a.JobIds.Contains(result.JobId) && !a.DateDeleted.HasValue).EmptyIfNull();
                        }
                        break;
                    case CommentAssociationType.Customer:
                        // For a customer, every undeleted contact is kept, with no per-job
                        // restriction.
                        var customer = _customerService.GetCustomerByServerId(associationId.Value);
                        if (customer != null && !customer.Contacts.IsNullOrEmpty())
                        {
                            items = customer.Contacts.Where(a => !a.DateDeleted.HasValue);
                        }
                        break;
                    case CommentAssociationType.Equipment:
                        break;
                    case CommentAssociationType.Note:
                        break;
                    default:
                        break;
                }

                return items.Where(a => a.IsPrimary)
                    .Select(a => new ContactPickerItem(a))
                    .Concat(items
                        .Where(a => !a.IsPrimary)
                        .OrderBy(a => a.FirstName)
                        .Select(a => new ContactPickerItem(a)));
            });
        }
        #endregion

        #region Invoices
        /// <summary>
        /// Works like GetQuoteItems, but for invoices: invoices of a job or a customer, deleted
        /// ones removed, newest DateCreated first, with associationId required for those types. The
        /// lambda is synchronous and returns Task.FromResult, which Task.Run unwraps, so the caller
        /// awaits the sequence itself.
        /// </summary>
        public async Task<IEnumerable<InvoicePickerItem>> GetInvoiceItems(CommentAssociationType associationType, int? associationId, Guid? associationGuid)
        {
            var items = Enumerable.Empty<InvoicePickerItem>();
            if (!_getUser().IsAuthenticated)
            {
                var exception = new Exception("User is not authenticated");
                _reportingService.HandledException(exception);

                return items;
            }

            return await Task.Run(() =>
            {
                switch (associationType)
                {
                    case CommentAssociationType.Job:
                        var associatedJobInvoice = _invoiceService.GetInvoicesByJobId(associationId.Value);

                        items = associatedJobInvoice.EmptyIfNull().Where(a => !a.DateDeleted.HasValue)
                                                        .OrderByDescending(a => a.DateCreated)
                                                        .Select(a => new InvoicePickerItem(a, false));
                        break;
                    case CommentAssociationType.Customer:
                        var associatedCustomerInvoice = _invoiceService.GetInvoicesByCustomerId(associationId.Value);

                        items = associatedCustomerInvoice.EmptyIfNull().Where(a => !a.DateDeleted.HasValue)
                                                        .OrderByDescending(a => a.DateCreated)
                                                        .Select(a => new InvoicePickerItem(a, false));
                        break;
                    case CommentAssociationType.Equipment:
                        break;
                    case CommentAssociationType.Note:
                        break;
                    default:
                        break;
                }
                return Task.FromResult(items);
            });
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Collects IndividualContactId values from Individual customers only, fetches those
        /// contacts in one call and indexes them by Id. A null result becomes an empty dictionary,
        /// so every lookup simply misses. The fetched contacts must have distinct Ids, because
        /// ToDictionary throws on a repeated key.
        /// </summary>
        private async Task<Dictionary<int, Contact>> GetContactDictionary(List<Customer> customerList)
        {
            var customerContactIdList = customerList
                .Where(a => a.Type == CustomerType.Individual && a.IndividualContactId.HasValue)
                .Select(a => a.IndividualContactId.Value);
            var customerContactList = await _customerService.GetContactsByIdList(customerContactIdList);

            return customerContactList.EmptyIfNull().ToDictionary(a => a.Id);
        }

        /// <summary>
        /// Returns every employee known to the service, not only the managed ones, sorted by
        /// FullName with section None. Nothing is awaited, so this async method completes
        /// synchronously.
        /// </summary>
        public async Task<IEnumerable<EmployeePickerItem>> GetAllEmployees()
        {
            if (!_getUser().IsAuthenticated)
            {
                return Enumerable.Empty<EmployeePickerItem>();
            }

            return _employeeService.GetEmployees()
                .EmptyIfNull()
                .OrderBy(a => a.FullName)
                .Select(a => new EmployeePickerItem(a, PickerSectionType.None));
        }
        #endregion
    }
}
