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
        InvoicePicker
    }
}
