using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.Pickers
{
    /// <summary>
    /// Parameters shared by searchable pickers. SearchDelegate is never set by the constructor, so
    /// it stays null unless assigned afterwards. SearchTextChanged, PickerType and ItemSelected are
    /// get-only and keep the values passed to the constructor.
    /// </summary>
    public class PickerParamsBase<T> where T : class, ISearchable<T>
    {
        /// <summary>
        /// Return the list you want the SearchText to parse
        /// </summary>
        public Func<Task<IEnumerable<T>>> GetData { get; set; }

        /// <summary>
        /// Search the parsed data list
        /// </summary>
        public Func<string, IEnumerable<T>> SearchDelegate { get; set; }

        /// <summary>
        /// Data Refreshed Callback
        /// </summary>
        public Func<Task<bool>> DataRefreshed { get; set; }

        /// <summary>
        /// An Action that is invoked when the SearchText changes
        /// </summary>
        public Action<string> SearchTextChanged { get; }

        public string InitialSearchText { get; set; }

        public PickerType PickerType { get; }

        /// <summary>
        /// An Action that is invoked when an Item is selected from the Search List.
        /// </summary>
        public Action<T> ItemSelected { get; }

        public PickerParamsBase(Func<Task<IEnumerable<T>>> getData, Action<T> itemSelected, Action<string> searchTextChanged, Func<Task<bool>> dataRefreshed, PickerType type, string initialSearchText)
        {
            GetData = getData;
            PickerType = type;
            ItemSelected = itemSelected;
            SearchTextChanged = searchTextChanged;
            DataRefreshed = dataRefreshed;
            InitialSearchText = initialSearchText;
        }
    }
}
