/*
 * Loads the contacts linked to a job or a customer, as set by the view parameters, and shows them
 * in the contacts list view. When the view reports ready, the driver subscribes to contact taps
 * and then looks up the association. For a job, it keeps only the contacts of the job's customer
 * whose job IDs include that job. For a customer, it takes all of that customer's contacts. Both
 * lists are ordered by creation date, and tapping a contact asks the view to open that contact by
 * ID.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.UI.Customers;

namespace VelraNia.Mobile.UI.Comments
{
    public class ContactsListViewDriver : ViewDriver<IContactsListView>
    {
        private IDisposable _onContactTapped;
        private readonly ReportingService _reportingService;
        private readonly IJobService _jobService;
        private readonly ICustomerService _customerService;
        private readonly ContactListViewParam _viewParams;

        public ContactsListViewDriver(ContactListViewParam viewParams, IContactsListView view, ReportingService reportingService, IJobService jobService, ICustomerService customerService)
        {
            _reportingService = reportingService;
            _jobService = jobService;
            _viewParams = viewParams;
            _customerService = customerService;
            SetView(view);
        }

        protected override async Task OnViewReadyAsync(IContactsListView view)
        {
            // The view can become ready more than once, so the old subscription is dropped first;
            // otherwise each tap would be handled twice.
            _onContactTapped?.Dispose();
            _onContactTapped = View.OnContactTapped.Subscribe(OnContactTapped);

            await InitializeView();
        }

        private async Task InitializeView()
        {
            var contacts = Enumerable.Empty<Contact>();

            switch (_viewParams.AssociationType)
            {
                case CommentAssociationType.Job:
                {
                    var job = _jobService.GetJob(_viewParams.AssociationId);
                    _jobService.FillCustomer(job);
                    // With no job or no customer, the empty sequence set above is loaded.
                    if (job?.Customer == null) break;

                    contacts = job.Customer.Contacts.Where(a => a.JobIds.Contains(job.JobId)).EmptyIfNull().OrderBy(a => a.DateCreated);

                    break;
                }
                case CommentAssociationType.Customer:
                    var customer = await _customerService.GetCustomerByServerId(_viewParams.AssociationId);
                    // If the customer is not found, contacts becomes null rather than empty.
                    contacts = customer?.Contacts.EmptyIfNull().OrderBy(a => a.DateCreated);
                    break;
                default:
                    break;
            }

            View?.LoadData(contacts);
        }

        private void OnContactTapped(Contact contact)
        {
            View.PushContactView(contact.Id);
        }
    }
}
