/*
 * Carries the quote picker's data loader and its selection, search and refresh callbacks to
 * PickerParamsBase, plus two display flags read by QuoteSearchIndexViewDriver.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.UI.Pickers;

namespace VelraNia.Mobile.UI.TimeTracking.Quotes
{
    public class QuoteSearchViewParams : PickerParamsBase<QuotePickerItem>
    {
        /// <summary>
        /// Both flags default to true; the driver further limits the search bar to lists of more
        /// than 10 items.
        /// </summary>
        public bool ShowEmbeddedSearchBar { get; }
        public bool ShowSwipeRefreshLayout { get; }

        /// <summary>
        /// pickerType defaults to QuotePicker, and initialSearchText is passed on to the base
        /// unchanged.
        /// </summary>
        public QuoteSearchViewParams(Func<Task<IEnumerable<QuotePickerItem>>> getData,
                                     Action<QuotePickerItem> itemSelected,
                                     Action<string> searchTextChanged,
                                     Func<Task<bool>> dataRefreshed,
                                     bool showEmbeddedSearchBar = true,
                                     bool showSwipeRefreshLayout = true,
                                     string initialSearchText = null,
                                     PickerType pickerType = PickerType.QuotePicker) : base(getData, itemSelected, searchTextChanged, dataRefreshed, pickerType, initialSearchText)
        {
            ShowEmbeddedSearchBar = showEmbeddedSearchBar;
            ShowSwipeRefreshLayout = showSwipeRefreshLayout;
        }
    }
}
