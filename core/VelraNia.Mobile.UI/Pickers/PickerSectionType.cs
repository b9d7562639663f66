namespace VelraNia.Mobile.UI.Pickers
{
    /// <summary>
    /// Values are explicit, start at 1 and leave 11 unused, so reordering members changes no value.
    /// default(PickerSectionType) is 0 and matches no member.
    /// </summary>
    public enum PickerSectionType
    {
        /// <summary>
        /// This section is for when none are available, and we want to make a clickable section to perform an action.
        /// </summary>
        None = 1,

        /// <summary>
        /// This section is for locations.
        /// </summary>
        Nearby = 2,

        //Section for quotes which were recently used
        RecentlyUsed = 3,

        /// <summary>
        /// This section is for recently used jobs or customers.
        /// </summary>
        RecentlyViewed = 4,

        /// <summary>
        /// This section is for jobs which are not associated with our current employee.
        /// </summary>
        Jobs = 5,

        /// <summary>
        /// This section is for customers.
        /// </summary>
        Customers = 6,

        /// <summary>
        /// This section is for jobs and customers.
        /// </summary>
        All = 7,

        /// <summary>
        /// This section is for quotes.
        /// </summary>
        Quotes = 8,

        /// <summary>
        /// This section is for invoices.
        /// </summary>
        Invoices = 9,
        Footer = 10,
        Single = 12
    }
}
