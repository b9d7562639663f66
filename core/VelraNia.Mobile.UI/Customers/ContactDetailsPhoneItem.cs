/*
 * A contact-details list row for one phone number, keeping the raw phone type alongside a display
 * label for it.
 */
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI.Extensions;

namespace VelraNia.Mobile.UI.Customers
{
    public class ContactDetailsPhoneItem : ContactDetailsItem
    {
        public ContactPhoneType PhoneType { get; }

        public string PhoneNumber { get; }

        /// <summary>
        /// Computed on every read from PhoneType through the GetContactPhoneTypeString extension;
        /// it is not stored.
        /// </summary>
        public string PhoneTypeDisplay { get => PhoneType.GetContactPhoneTypeString(); }

        public ContactDetailsPhoneItem(ContactPhoneType phoneType, string phoneNumber) : base(ContactDetailsItemType.Phone)
        {
            PhoneType = phoneType;
            PhoneNumber = phoneNumber;
        }
    }
}
