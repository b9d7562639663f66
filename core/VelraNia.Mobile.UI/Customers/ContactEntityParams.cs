/*
 * Wraps the callback that receives the ContactPickerItem the user selects.
 */
using System;

namespace VelraNia.Mobile.UI.Customers
{
    public class ContactEntityParams
    {
        public Action<ContactPickerItem> ContactSelected { get; }

        public ContactEntityParams(Action<ContactPickerItem> contactSelected)
        {
            ContactSelected = contactSelected;
        }
    }
}
