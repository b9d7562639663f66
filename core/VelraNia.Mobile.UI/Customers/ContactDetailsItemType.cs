/*
 * Kinds of rows on a contact details list; Header has value 0, so it is the enum's default.
 */
namespace VelraNia.Mobile.UI.Customers
{
    public enum ContactDetailsItemType
    {
        Header,
        Notes,
        Phone,
        Email,
    }
}
