/*
 * Asynchronously builds the item lists that picker and search screens display. These cover recent
 * and searchable jobs and customers, and job, task, employee, contact, quote and invoice items.
 * Grouping flags and a PickerType shape the job and customer lists.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Invoices;
using VelraNia.Mobile.UI.JobAndCustomerSearch;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.Pickers.EmployeePicker;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.UI.TimeTracking.Quotes;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.UI.Helpers
{
    public interface IPickerHelper
    {
        Task<List<JobCustomerSearchItem>> GetRecentJobsAndCustomers();

        Task<IEnumerable<CustomerPickerItem>> GetRecentCustomers(PickerType pickerType);

        Task<IEnumerable<CustomerPickerItem>> GetCustomerItems(bool groupCustomers, PickerType pickerType);

        Task<IEnumerable<JobCustomerSearchItem>> GetJobsAndCustomersForSearch();

        Task<IEnumerable<JobPickerItem>> GetJobItems(bool groupJobs, PickerType pickerType);

        Task<IEnumerable<TaskPickerItem>> GetTaskItems(Job job, bool groupTasks);

        /// <summary>
        /// requireCurrentUser defaults to false; GetAllEmployees takes no filter at all.
        /// </summary>
        Task<IEnumerable<EmployeePickerItem>> GetEmployees(bool requireCurrentUser = false);

        Task<IEnumerable<EmployeePickerItem>> GetAllEmployees();

        /// <summary>
        /// The association is given as a type plus a nullable int id and a nullable Guid, so either
        /// form of identifier can be passed. Quotes and invoices follow the same pattern.
        /// </summary>
        Task<IEnumerable<ContactPickerItem>> GetContactItems(CommentAssociationType associationType, int? associationId, Guid? associationGuid);

        Task<IEnumerable<QuotePickerItem>> GetQuoteItems(CommentAssociationType associationType, int? associationId, Guid? associationGuid);

        Task<IEnumerable<InvoicePickerItem>> GetInvoiceItems(CommentAssociationType associationType, int? associationId,
            Guid? associationGuid);
    }
}
