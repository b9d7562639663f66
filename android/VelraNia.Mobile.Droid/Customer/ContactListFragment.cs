/*
 * Shows a searchable list of contacts for a controller that drives it through IContactsListView.
 * Typing in the search view is pushed out as SearchTextChanged, and the controller answers with
 * SetData. A tapped row reaches ItemSelected through the subject handed to ContactListAdapter.
 * SetData also switches between the list and a no-contacts message when the data is empty. UI
 * updates are posted to the UI thread and are skipped once the fragment has no activity.
 */
using System;
using System.Reactive.Subjects;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Comments;
using VelraNia.Mobile.UI.Customers;
using VelraNia.Mobile.UI.Pickers;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace VelraNia.Mobile.Droid.Customer
{
    public class ContactListFragment : DrivenFragment, SearchView.IOnQueryTextListener, IContactsListView
    {
        private RecyclerView _recyclerView;
        private ProgressBar _progressBar;
        private TextView _noComments;
        private SearchView _searchView;
        private ContactListAdapter _recyclerAdapter;

        private readonly Subject<ContactPickerItem> _onContactTapped = new Subject<ContactPickerItem>();
        private readonly Subject<string> _onSearchTextChanged = new Subject<string>();

        public IObservable<object> DataRefreshed => new Subject<object>();

        public IObservable<string> SearchTextChanged => _onSearchTextChanged;
        public IObservable<ContactPickerItem> ItemSelected => _onContactTapped;

        [Inject] private IReportingService _reportingService { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_contacts_list, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            // Injection must come before the adapter is created, because the adapter takes
            // _reportingService.
            this.InjectProperties();

            _progressBar = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            _noComments = view.FindViewById<TextView>(Resource.Id.noCommentsTextView);
            _recyclerAdapter = new ContactListAdapter(_onContactTapped, _reportingService);
            _recyclerView = view.FindViewById<RecyclerView>(Resource.Id.contactsRecyclerView);
            _recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            // Draws a divider line between rows.
            _recyclerView.AddItemDecoration(new DividerItemDecoration(Context, DividerItemDecoration.Vertical));
            _recyclerView.SetAdapter(_recyclerAdapter);

            _searchView = view.FindViewById<SearchView>(Resource.Id.searchView);
            _searchView.QueryHint = LocalizedStrings.SearchContacts;
            _searchView.SetOnQueryTextListener(this);
            // Keeps the search field expanded instead of collapsed to an icon; ClearFocus stops
            // the keyboard from opening on arrival.
            _searchView.SetIconifiedByDefault(false);
            _searchView.ClearFocus();
            // AdjustResize shrinks the window when the keyboard opens, so the list stays above it.
            Activity.Window.SetSoftInputMode(SoftInput.AdjustResize);

            _noComments.Text = LocalizedStrings.NoContacts;
        }

        public override void OnError(string message)
        {
            Activity?.RunOnUiThread(() => { Toast.MakeText(Context, message, ToastLength.Short).Show(); });
        }

        public bool RefreshData()
        {
            // Discarding cached row views makes the list create fresh ones on the next layout
            // instead of reusing old ones.
            Activity?.RunOnUiThread(() => { _recyclerView.GetRecycledViewPool().Clear(); });
            return true;
        }

        public bool SelectElement(object record)
        {
            return true;
        }

        public void ShowContactSearch(bool show)
        {
            Activity?.RunOnUiThread(() => { _searchView.Visibility = show ? ViewStates.Visible : ViewStates.Gone; });
        }

        public void DismissKeyboard()
        {
            if (_searchView != null)
                Common.Extensions.DismissKeyboard(_searchView, Activity);
        }

        public void SetData(System.Collections.Generic.IEnumerable<ContactPickerItem> data, PickerType pickerType)
        {
            // The adapter's SetData is awaited before notifying, so rows redraw only once the new
            // items are in place. The empty check then chooses between showing the list or the
            // message.
            Activity?.RunOnUiThread(async () =>
            {
                await _recyclerAdapter.SetData(data);

                _recyclerAdapter.NotifyDataSetChanged();

                ToggleTextView(data.IsNullOrEmpty());
            });
        }

        public void PopView()
        {
            Navigation.NavigationHelper.Pop();
        }

        public void ShowLoading(string message)
        {
            Activity?.RunOnUiThread(() => { _progressBar.Visibility = ViewStates.Visible; });
        }

        public void HideLoading()
        {
            Activity?.RunOnUiThread(() => { _progressBar.Visibility = ViewStates.Gone; });
        }

        public void StopRefreshing()
        {
        }

        public void SetSearchResultsLabelText(string text, bool show)
        {
        }

        /// <summary>
        /// hide means the data is empty: the message shows and the list hides. Nothing happens
        /// until both views exist.
        /// </summary>
        private void ToggleTextView(bool hide)
        {
            if (_noComments != null && _recyclerView != null)
            {
                if (hide)
                {
                    _noComments.Visibility = ViewStates.Visible;
                    _recyclerView.Visibility = ViewStates.Gone;
                }
                else
                {
                    _noComments.Visibility = ViewStates.Gone;
                    _recyclerView.Visibility = ViewStates.Visible;
                }
            }
        }

        public bool OnQueryTextChange(string newText)
        {
            // Fires on every keystroke, including when the text is cleared; returning true marks
            // the change as handled.
            _onSearchTextChanged.OnNext(newText);
            return true;
        }

        /// <summary>
        /// Returning false leaves submit to the SearchView's default handling.
        /// </summary>
        public bool OnQueryTextSubmit(string newText) => false;
    }
}
