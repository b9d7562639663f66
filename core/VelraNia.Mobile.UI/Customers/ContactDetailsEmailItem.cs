/*
 * A contact-details list row holding one email address, tagged with the Email item type.
 */
namespace VelraNia.Mobile.UI.Customers
{
    public class ContactDetailsEmailItem : ContactDetailsItem
    {
        public string Email { get; }

        public ContactDetailsEmailItem(string email) : base(ContactDetailsItemType.Email)
        {
            Email = email;
        }
    }
}
