/*
 * Contact list picker driver that relies on the picker base for loading and selection, and adds
 * only the rule for when the search box is shown.
 */
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.UI.Pickers;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.Customers
{
    public class ContactsListViewDriver : PickerViewDriverBase<IContactsListView, ContactPickerItem>
    {
        public ContactsListViewDriver(ContactListViewParam viewParams, IContactsListView view, IReportingService reportingService,
            IPushObjectEventNotification pushObjectEventNotification) : base(view, reportingService, viewParams, null, LocalizedStrings.LoadingContacts, string.Empty, pushObjectEventNotification)
        {
        }

        protected override async Task OnViewAppearedAsync(IContactsListView view)
        {
            await base.OnViewAppearedAsync(view);

            // Checked after the base appear logic finishes; more than 10 items shows the search
            // box, e.g. 11 shows it and 10 hides it.
            View?.ShowContactSearch(Data.Count > 10);
        }
    }
}
