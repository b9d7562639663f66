/*
 * Binds contact picker items through the shared picker adapter base with the contact picker type;
 * taps go into the subject passed in.
 */
using System.Reactive.Subjects;
using VelraNia.Mobile.Droid.Features.TimeTracking;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Pickers;

namespace VelraNia.Mobile.Droid.Customer
{
    internal class ContactListAdapter : PickerAdapterBase<ContactPickerItem>
    {
        public ContactListAdapter(Subject<ContactPickerItem> onContactTapped, IReportingService reporting)
            : base(onContactTapped, reporting, PickerType.Contact)
        {
        }
    }
}
