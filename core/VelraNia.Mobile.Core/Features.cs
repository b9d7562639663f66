namespace VelraNia.Mobile.Core
{
    /// <summary>
    /// Specifies the names of the App feature flags.
    /// This must be a 1:1 match with FeatureFlagName.
    /// </summary>
    public enum Features
    {
        /// <summary>
        /// Adding, renaming or reordering a member here needs the same change in FeatureFlagName.
        /// </summary>
        InvoiceView,
        InvoiceAddEdit,
        CustomerRealTimeSync,        
        EmployeeRealTimeSync,
        Invoicing,
        Customers,
        MobileCommun,
    }
}
