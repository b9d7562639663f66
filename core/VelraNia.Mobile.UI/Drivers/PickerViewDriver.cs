/*
 * Runs a tabbed, searchable picker in which each PickerItemAdapter becomes one tab, ordered by its
 * Ordinal, and supplies that tab's items. When the view is ready, the first tab is selected and
 * loaded without a search. After that, tab changes and search-text changes each reload the list
 * through GetItems, reusing the remembered search text or tab so the two filters combine. Choosing
 * an item calls the caller's callback and then closes the picker. The three view subscriptions
 * exist only between appear and disappear, and each failure is reported and shown on the view as a
 * generic error message.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.UI.ViewModels;
using VelraNia.Mobile.UI.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.UI.Drivers
{
    public class PickerViewDriver : ViewDriver<IPickerView>
    {
        private readonly PickerItemAdapter[] _itemAdapters;
        private readonly Action<PickerItem> _selectionMade;
        private readonly TimeSpan _searchTextBuffer;
        private readonly ReportingService _reporting;

        private string _currentViewSearchText;
        private Tab _currentViewItemTab;

        private IDisposable _typeSelectionSub;
        private IDisposable _searchTextSub;
        private IDisposable _selectionSub;

        public PickerViewDriver(
            IPickerView view,
            Configuration config,
            ReportingService reporting,
            IEnumerable<PickerItemAdapter> adapters, Action<PickerItem> onSelected)
        {
            // At least one adapter is required, because the first tab is later taken from the
            // adapters when the view becomes ready.
            if (adapters.IsNullOrEmpty())
                throw new ArgumentException("Picker View needs at least one adapter specified");

            _searchTextBuffer = config.SearchBoxControlBuffer;
            _reporting = reporting;

            _itemAdapters = adapters.ToArray();
            _selectionMade = onSelected;

            SetView(view);
        }

        /// <summary>
        /// This is async void, so the try/catch is the only place a loading exception can be
        /// handled; no caller can observe it.
        /// </summary>
        protected override async void OnViewReady(IPickerView view)
        {
            var pickerTypes = GetTabs().ToArray();

            view.OnPickingTypesSet(pickerTypes);

            if (pickerTypes.Length == 0)
                return;

            _currentViewItemTab = pickerTypes.FirstOrDefault();

            view.OnPickerTypeSelected(_currentViewItemTab);

            try
            {
                // The search text is null here, so GetItems returns the adapter's full list.
                var items = await GetItems(_currentViewItemTab.Title, null);

                view.OnPickerSetChanged(items, _currentViewItemTab);
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        protected override void OnViewAppeared(IPickerView view)
        {
            _typeSelectionSub = view.PickerTypeSelection.Subscribe(OnTypeChanged);
            _searchTextSub = view.SearchText.Subscribe(OnSearchTextChanged);
            _selectionSub = view.ItemSelection.Subscribe(OnSelectionMade);
        }

        protected override void OnViewDisappeared(IPickerView view)
        {
            _typeSelectionSub?.Dispose();
            _searchTextSub?.Dispose();
            _selectionSub?.Dispose();
        }

        private async void OnTypeChanged(Tab pickerTab)
        {
            try
            {
                // The view is captured before the await, so the loaded items go to the same view
                // object that received the tab selection.
                var v = View;

                _currentViewItemTab = pickerTab;

                v.OnPickerTypeSelected(_currentViewItemTab);

                var items = await GetItems(pickerTab.Title, _currentViewSearchText);

                v.OnPickerSetChanged(items, _currentViewItemTab);
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        private async void OnSearchTextChanged(string text)
        {
            try
            {
                var v = View;

                _currentViewSearchText = text;

                // The adapter is chosen by the tab remembered from OnViewReady or from the last
                // tab change.
                var items = await GetItems(_currentViewItemTab.Title, text);

                v?.OnPickerSetChanged(items, _currentViewItemTab);
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        private void OnSelectionMade(PickerItem item)
        {
            try
            {
                // The callback runs before the picker closes, so if it throws, the picker stays
                // open and the error is shown.
                _selectionMade?.Invoke(item);
                View.ClosePicker();
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        private async Task<IReadOnlyList<PickerItem>> GetItems(string currentSelection, string searchText)
        {
            // Adapters are matched by Title. If two adapters share a title, only the first is ever
            // used, and an unknown title yields an empty list.
            var adapter = _itemAdapters.FirstOrDefault(a => a.Title == currentSelection);

            if (adapter == null)
                return new List<PickerItem>();

            // Null, empty or whitespace-only text counts as no search; for example, "  " returns
            // every item. ToList also runs any deferred query the adapter returned.
            if (string.IsNullOrWhiteSpace(searchText))
                return (await adapter.GetItems()).ToList();

            return (await adapter.GetItemsWithSearch(searchText)).ToList();
        }

        private IEnumerable<Tab> GetTabs()
        {
            // Sorting by Ordinal sets the tab order; for example, adapters given with ordinals 1
            // then 0 produce tabs 0, 1.
            return _itemAdapters.OrderBy(ta => ta.Ordinal)
                .Select(ta => new Tab(ta.Ordinal, ta.Title));
        }

        private void ReportError(Exception ex)
        {
            _reporting.HandledException(ex);
            View?.OnError("Sorry, an error has occurred.");
        }
    }
}
