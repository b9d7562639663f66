/*
 * Picker kinds. The short names are aliases with the same values, so Job equals JobPicker, and the
 * two cannot appear as separate switch cases.
 */
namespace VelraNia.Mobile.UI.Pickers
{
    public enum PickerType
    {
        JobPicker,
        JobSearch,
        TaskPicker,
        EmployeePicker,
        CustomerPicker,
        CustomerSearch,
        CustomerContact,
        JobAndCustomerSearch,
        QuotePicker,
        InvoicePicker,
        Job = JobPicker,
        Task = TaskPicker,
        Employee = EmployeePicker,
        Customer = CustomerPicker,
        Contact = CustomerContact,
        Quote = QuotePicker,
        Invoice = InvoicePicker
    }
}
