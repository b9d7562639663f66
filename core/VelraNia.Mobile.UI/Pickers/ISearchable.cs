namespace VelraNia.Mobile.UI.Pickers
{
    /// <summary>
    /// Items filtered by the picker views. IsVisible is settable, so a search can hide an item
    /// without removing it from the data.
    /// </summary>
    public interface ISearchable<T>
    {
        /// <summary>
        /// Determines if this instance matches the provided search text.
        /// </summary>
        /// <param name="searchTerm">The term to search for.</param>
        public bool IsMatch(string searchTerm);

        /// <summary>
        /// Determines if this instance should be visible in the results.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Gets the type of the section.  Used for filtering.
        /// </summary>
        PickerSectionType SectionType { get; }

        /// <summary>
        /// Gets the title of the section.
        /// </summary>
        string SectionTitle { get; }

        /// <summary>
        /// Used on the client side to determine which options should be shown.  Not used in our business logic.
        /// </summary>
        PickerType PickerType { get; }

        /// <summary>
        /// Keeps track of what type of data item it is for use in events.
        /// </summary>
        PickerDataItemType ItemType { get; }
    }
}
