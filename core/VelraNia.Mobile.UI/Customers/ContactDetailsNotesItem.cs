/*
 * A contact-details list row holding the contact's notes, tagged with the Notes item type.
 */
namespace VelraNia.Mobile.UI.Customers
{
    public class ContactDetailsNotesItem : ContactDetailsItem
    {
        public string Notes { get; }

        public ContactDetailsNotesItem(string notes) : base(ContactDetailsItemType.Notes)
        {
            Notes = notes;
        }
    }
}
