/*
 * The top row of the contact details list, holding the name, role, business name and email, plus
 * flags that enable the text, call and email buttons.
 */
namespace VelraNia.Mobile.UI.Customers
{
    public class ContactDetailsHeaderItem : ContactDetailsItem
    {
        public string Name { get; }

        public string Role { get; }

        public string BusinessName { get; }

        public string Email { get; }

        public bool EnableTextButton { get; }

        public bool EnableCallButton { get; }

        /// <summary>
        /// Unlike the text and call flags passed in by the caller, this one is derived: the email
        /// button is enabled only when Email is non-empty.
        /// </summary>
        public bool EnableEmailButton { get => !string.IsNullOrEmpty(Email); }

        public ContactDetailsHeaderItem(string name, string role, string businessName, string email, bool enableTextButton, bool enableCallButton) :
            base(ContactDetailsItemType.Header)
        {
            Name = name;
            Role = role;
            BusinessName = businessName;
            Email = email;
            EnableTextButton = enableTextButton;
            EnableCallButton = enableCallButton;
        }
    }
}
