/*
 * Carries the inputs for the invoice search picker. The data loader, the selection, search-text
 * and refresh callbacks, and the picker type all go to the shared picker parameters. Two extra
 * flags, read by the invoice search driver, control the embedded search bar and the
 * swipe-to-refresh layout.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.UI.Pickers;

namespace VelraNia.Mobile.UI.Invoices.InvoiceSearch
{
    public class InvoiceSearchViewParams : PickerParamsBase<InvoicePickerItem>
    {
        /// <summary>
        /// Both flags default to true, the picker type defaults to the invoice picker and
        /// initialSearchText defaults to null. The base takes pickerType before initialSearchText,
        /// the reverse of this constructor's order.
        /// </summary>
        public InvoiceSearchViewParams(Func<Task<IEnumerable<InvoicePickerItem>>> getData, 
                                       Action<InvoicePickerItem> itemSelected, 
                                       Action<string> searchTextChanged,
                                       Func<Task<bool>> dataRefreshed,
                                       bool showEmbeddedSearchBar = true, 
                                       bool showSwipeRefreshLayout = true, 
                                       string initialSearchText = null, 
                                       PickerType pickerType = PickerType.InvoicePicker) 
            : base(getData,
                   itemSelected, 
                   searchTextChanged, 
                   dataRefreshed, 
                   pickerType, 
                   initialSearchText)
        {
            ShowEmbeddedSearchBar = showEmbeddedSearchBar;
            ShowSwipeRefreshLayout = showSwipeRefreshLayout;
        }

        /// <summary>
        /// Even when this is true, the driver shows the search bar only when more than 10 items are
        /// loaded.
        /// </summary>
        public bool ShowEmbeddedSearchBar { get; }
        public bool ShowSwipeRefreshLayout { get; }
    }
}
