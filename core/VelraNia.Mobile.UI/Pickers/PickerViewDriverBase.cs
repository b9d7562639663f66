/*
 * Drives a searchable picker screen. It loads the item list through the supplied parameters,
 * filters that list as the user types, and pushes results, a no-results label and loading or
 * refresh state to the view. OnViewAppearedAsync loads the data and replays the last or initial
 * search. OnViewAppeared subscribes to the view's search, refresh and selection streams and, for
 * picker types in the sync map, to push notifications. The loaded list and the last normalized
 * search text are shared by every path. Each reload route ends in OnSearchTextChangedAsync, and
 * OnViewDisappeared disposes all the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Locale;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models.Common;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Pickers
{
    public class PickerViewDriverBase<TView, T> : ViewDriver<TView> where TView : class, IPickerViewGeneric<T> where T : class, ISearchable<T>
    {
        readonly IReportingService _reportingService;
        readonly INetworkStatus _networkStatus;
        readonly IPushObjectEventNotification _pushObjectEventNotification;

        /// <summary>
        /// These subscriptions are live only while the view is shown. OnViewDisappeared disposes
        /// and nulls each one, so the next appearance creates fresh ones.
        /// </summary>
        IDisposable _searchTextChange;
        IDisposable _dataRefreshed;
        IDisposable _itemSelected;
        IDisposable _pushObjectEventObs;

        readonly string _loadingText;
        readonly string _noResultsText;

        /// <summary>
        /// Holds the full, unfiltered item list. An empty list also acts as a reload signal,
        /// because OnSearchTextChangedAsync calls GetData whenever it finds the list null or empty.
        /// </summary>
        public List<T> Data { get; protected set; } = new List<T>();

        /// <summary>
        /// Stores the last search in its lowered, trimmed form, so a revisit, a push event or a
        /// pull-to-refresh can replay the same filter over fresh data.
        /// </summary>
        string _oldSearchText = string.Empty;

        readonly PickerParamsBase<T> _paramz;

        /// <summary>
        /// Maps each picker type to the sync object types whose push events should invalidate its
        /// list. QuotePicker, for example, reacts to both sales document and location events.
        /// Picker types missing from this map get no push subscription.
        /// </summary>
        readonly Dictionary<PickerType, List<MobileAppObjectSyncType>> _pickerTypeToSyncTypeDictionary = new Dictionary<PickerType, List<MobileAppObjectSyncType>>
        {
            {PickerType.JobPicker, new List<MobileAppObjectSyncType> {MobileAppObjectSyncType.Job}},
            {PickerType.JobSearch, new List<MobileAppObjectSyncType> {MobileAppObjectSyncType.Job}},
            {PickerType.TaskPicker, new List<MobileAppObjectSyncType> {MobileAppObjectSyncType.TaskGroup}},
            {PickerType.EmployeePicker, new List<MobileAppObjectSyncType> {MobileAppObjectSyncType.Employee}},
            {PickerType.CustomerPicker, new List<MobileAppObjectSyncType> {MobileAppObjectSyncType.Location}},
            {PickerType.CustomerSearch, new List<MobileAppObjectSyncType> {MobileAppObjectSyncType.Location}},
            {PickerType.CustomerContact, new List<MobileAppObjectSyncType> {MobileAppObjectSyncType.LocationContact}},
            {PickerType.JobAndCustomerSearch, new List<MobileAppObjectSyncType> {MobileAppObjectSyncType.Job, MobileAppObjectSyncType.Location}},
            {PickerType.QuotePicker, new List<MobileAppObjectSyncType> {MobileAppObjectSyncType.SalesDocument, MobileAppObjectSyncType.Location}},
            {PickerType.InvoicePicker, new List<MobileAppObjectSyncType> {MobileAppObjectSyncType.Invoice}},
        };
        
        public PickerViewDriverBase(TView view, IReportingService reporting, PickerParamsBase<T> paramz, INetworkStatus networkStatus, string loadingText, string noResultsText, IPushObjectEventNotification pushObjectEventNotification)
        {
            _reportingService = reporting;
            _networkStatus = networkStatus;
            _loadingText = loadingText;
            _noResultsText = noResultsText;
            _paramz = paramz;
            _pushObjectEventNotification = pushObjectEventNotification;
            SetView(view);
        }

        protected override async Task OnViewAppearedAsync(TView view)
        {
            try
            {
                view.ShowLoading(_loadingText);

                // Loads on a background task. Any exception from GetData here lands in the catch
                // below, which reports it, shows a generic error and hides the loading indicator.
                Data = await Task.Run(async () =>
                {
                    return (await _paramz.GetData()).ToList();
                });

                //When this View is revisited on the Navigation Backstack, allow the "search" to continue where it was last left.
                if (!string.IsNullOrEmpty(_oldSearchText))
                {
                    // A saved search takes precedence over InitialSearchText. The search method
                    // loads data if needed and sets the view's data itself, so SetData is called
                    // directly only when there is no text to apply.
                    await Task.Run(async () => await OnSearchTextChangedAsync(_oldSearchText));
                }
                else if (!string.IsNullOrEmpty(_paramz?.InitialSearchText))
                {
                    await Task.Run(async () => await OnSearchTextChangedAsync(_paramz.InitialSearchText));
                    
                }
                else
                {
                    view?.SetData(Data, _paramz.PickerType);
                }

                view?.HideLoading();
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                view?.OnError(LocalizedStrings.SorrySomethingWentWrong);
                view?.HideLoading();
            }
        }

        protected override void OnViewAppeared(TView view)
        {
            // The search handler is attached only when none exists, so a second appearance without
            // a disappearance does not add a duplicate. The other subscriptions are disposed and
            // replaced instead.
            if (_searchTextChange == null)
            {
                _searchTextChange = view.SearchTextChanged.Subscribe(async text =>
                {
                    try
                    {
                        // Exceptions from the search are only reported here; nothing is shown on
                        // the view.
                        await OnSearchTextChangedAsync(text);
                    }
                    catch (Exception ex)
                    {
                        _reportingService.HandledException(ex);
                    }
                });
            }

            _dataRefreshed?.Dispose();
            _dataRefreshed = view.DataRefreshed.Subscribe(async obj => await OnDataRefreshedAsync());

            _itemSelected?.Dispose();
            _itemSelected = view.ItemSelected.Subscribe(OnItemSelected);

            if (_pickerTypeToSyncTypeDictionary.TryGetValue(_paramz.PickerType, out List<MobileAppObjectSyncType> syncTypeList))
            {
                _pushObjectEventObs?.Dispose();
                _pushObjectEventObs = _pushObjectEventNotification.Queue.Subscribe(async state =>
                {
                    // On a matching push event the list is emptied, so the following search call
                    // reloads it through GetData and then reapplies the saved text. With empty
                    // text, that shows the whole fresh list.
                    if (state.IsType(syncTypeList))
                    {
                        Data = new List<T>();
                        
                        try
                        {
                            await OnSearchTextChangedAsync(_oldSearchText);
                        }
                        catch (Exception ex)
                        {
                            _reportingService.HandledException(ex);
                        }
                    } 
                });
            }
        }

        protected override void OnViewDisappeared(TView view)
        {
            _searchTextChange?.Dispose();
            _searchTextChange = null;

            _dataRefreshed?.Dispose();
            _dataRefreshed = null;

            _itemSelected?.Dispose();
            _itemSelected = null;

            _pushObjectEventObs?.Dispose();
            _pushObjectEventObs = null;
        }

        void OnItemSelected(T item)
        {
            // A missing parameter object or a missing callback makes selection a no-op.
            if (_paramz != null && _paramz.ItemSelected != null)
            {
                _paramz.ItemSelected(item);
            }
        }

        /// <summary>
        /// This is the shared path for typing, reappearance, push events and refresh. It reloads
        /// the list if it is empty, tells the caller about the text, then shows either the full
        /// list or filtered results along with the matching label state. Exceptions propagate to
        /// the caller, and every caller wraps this call in its own try/catch.
        /// </summary>
        async Task OnSearchTextChangedAsync(string text)
        {
            // View is read once so the whole update targets the same instance. If it is null, data
            // may still be fetched, but nothing is shown and the caller is not notified.
            var view = View;
            
            if (Data.IsNullOrEmpty())
            {
                Data = await Task.Run(async () =>
                {
                    if (_paramz != null && _paramz.GetData != null)
                    {
                        // EmptyIfNull turns a null GetData result into an empty list. With no
                        // GetData at all the list stays empty and is fetched again on the next
                        // call.
                        return (await _paramz.GetData()).EmptyIfNull().ToList();
                    }

                    return new List<T>();
                });
            }

            if (view != null)
            {
                if (_paramz != null && _paramz.SearchTextChanged != null)
                {
                    _paramz.SearchTextChanged(text);
                    // InitialSearchText is overwritten with the raw text only when a
                    // SearchTextChanged callback exists.
                    _paramz.InitialSearchText = text;
                }

                // The normalized text is what gets saved and what IsMatch receives; for example, "
                // Smith " becomes "smith". The SearchDelegate below still receives the raw text.
                var searchString = (text == null) ? string.Empty : text.ToLower().Trim();
                _oldSearchText = searchString;
                if (string.IsNullOrWhiteSpace(searchString))
                {
                    // Blank text clears the results label and shows the full list.
                    view?.SetSearchResultsLabelText(string.Empty, false);
                    view?.SetData(Data, _paramz.PickerType);
                }
                else if (_paramz != null && _paramz.SearchDelegate != null)
                {
                    var result = await Task.Run(() =>
                    {
                        return _paramz.SearchDelegate(text).EmptyIfNull().ToList();
                    });

                    // Button and Label rows don't count as results. If only such rows come back,
                    // for example a single button row, the no-results label appears while those
                    // rows are still passed to SetData.
                    if (result.Where(a => a.ItemType != PickerDataItemType.Button && a.ItemType != PickerDataItemType.Label).IsNullOrEmpty())
                    {
                        view?.SetSearchResultsLabelText(_noResultsText, true);
                    }
                    else
                    {
                        view?.SetSearchResultsLabelText(string.Empty, false);
                    }

                    view?.SetData(result, _paramz.PickerType);
                }
                else
                {
                    var result = await Task.Run(() =>
                    {
                        // Without a SearchDelegate, each item's IsMatch decides whether it matches
                        // the normalized text.
                        return Data.Where(a => a.IsMatch(searchString)).EmptyIfNull().ToList();
                    });

                    if (result.Where(a => a.ItemType != PickerDataItemType.Button && a.ItemType != PickerDataItemType.Label).IsNullOrEmpty())
                    {
                        view?.SetSearchResultsLabelText(_noResultsText, true);
                    }
                    else
                    {
                        view?.SetSearchResultsLabelText(string.Empty, false);
                    }

                    view?.SetData(result, _paramz.PickerType);
                }
            }
        }

        async Task OnDataRefreshedAsync()
        {
            var view = View;

            try
            {
                // When offline, the refresh stops the spinner and shows a no-network message
                // without ever calling DataRefreshed.
                if (!_networkStatus.GetInternetReachability())
                {
                    view.StopRefreshing();
                    view.OnError(LocalizedStrings.NoNetworkAvailablePleaseTryAgainLater);
                    return;
                }
                else
                {
                    // refreshed is true only when a DataRefreshed callback exists and returns
                    // true. Only then is the list reloaded and the saved search reapplied;
                    // otherwise the spinner simply stops.
                    var refreshed = await Task.Run(async () => _paramz != null && _paramz.DataRefreshed != null && await _paramz.DataRefreshed());

                    if (refreshed == true)
                    {
                        Data = await Task.Run(async () =>
                        {
                            return (await _paramz.GetData()).ToList();
                        });

                        await OnSearchTextChangedAsync(_oldSearchText);
                    }

                    view?.StopRefreshing();
                }
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                view?.StopRefreshing();
                view?.OnError(LocalizedStrings.SorrySomethingWentWrong);
            }
        }
    }
}
