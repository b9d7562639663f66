/*
 * Tags each picker item with what it represents, including the non-data Button and Label rows.
 */
namespace VelraNia.Mobile.UI.Pickers
{
    public enum PickerDataItemType
    {
        Job,
        Customer,
        CustomerContact,
        Task,
        Button,
        Label,
        Employee,
        Quote,
        Invoice
    }
}
