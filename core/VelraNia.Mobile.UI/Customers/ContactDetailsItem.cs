/*
 * Base row type for the contact details list; Type tells the view which subclass, and so which
 * layout, each row uses.
 */
namespace VelraNia.Mobile.UI.Customers
{
    public class ContactDetailsItem
    {
        public ContactDetailsItemType Type { get; }

        public ContactDetailsItem(ContactDetailsItemType type)
        {
            Type = type;
        }
    }
}
