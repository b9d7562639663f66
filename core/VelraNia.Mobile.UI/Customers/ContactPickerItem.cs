/*
 * Wraps a Contact as a searchable picker entry with no section grouping; it is visible by default
 * and is matched by the contact's full name.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.UI.Pickers;
using System;

namespace VelraNia.Mobile.UI.Customers
{
    public class ContactPickerItem : ISearchable<ContactPickerItem>
    {
        public Contact Contact { get; }

        public PickerSectionType SectionType => PickerSectionType.None;

        public PickerDataItemType ItemType => PickerDataItemType.CustomerContact;

        /// <summary>
        /// Explicit interface members: these items have no section title and always report the
        /// CustomerContact picker type.
        /// </summary>
        string ISearchable<ContactPickerItem>.SectionTitle => string.Empty;

        PickerType ISearchable<ContactPickerItem>.PickerType => PickerType.CustomerContact;

        public bool IsVisible { get; set; } = true;

        public ContactPickerItem(Contact contact)
        {
            Contact = contact;
        }

        /// <summary>
        /// A case-insensitive substring match on FullName, e.g. "ann" matches "Joanne Smith".
        /// </summary>
        bool ISearchable<ContactPickerItem>.IsMatch(string searchTerm)
        {
            return Contact.FullName.Contains(searchTerm, StringComparison.OrdinalIgnoreCase);
        }
    }
}
