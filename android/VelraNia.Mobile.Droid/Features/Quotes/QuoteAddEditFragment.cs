/*
 * Runs an Android screen for creating or editing a quote as a passive view: user actions are
 * published through Rx subjects that another object subscribes to, and that object pushes state
 * back through SetQuote, SetTitle, SetCanRemoveCustomer and the navigation methods. Before each
 * outgoing tap event except back, the typed quote ID is copied into the held Quote by BindToModel,
 * so subscribers see the current text. BindToView renders the customer block, ID, total and a
 * flattened line item list on the UI thread. The Save toolbar item is kept visible only while the
 * ID field holds non-whitespace text, tracked through the text watcher and a cached flag.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;

using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;

using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Quotes;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.Droid.Features.Quotes
{
    /// <summary>
    /// Implements ITextWatcher itself so that edits to the quote ID field reach
    /// UpdateSaveMenuOption directly.
    /// </summary>
    public class QuoteAddEditFragment : DrivenFragment, IQuoteAddEditView, ITextWatcher
    {
        #region IQuoteAddEditView

        /// <summary>
        /// Each back press sends the current Save-visibility flag here (see OnResume), not a fixed
        /// value.
        /// </summary>
        private readonly Subject<bool> _onCancelTapped = new Subject<bool>();
        public IObservable<bool> OnCancelTapped => _onCancelTapped;

        private readonly Subject<Quote> _onSaveTapped = new Subject<Quote>();
        public IObservable<Quote> OnSaveTapped => _onSaveTapped;

        /// <summary>
        /// Emits false from the blank customer prompt and true from the edit link, so subscribers
        /// can tell the two entry points apart.
        /// </summary>
        private readonly Subject<object> _onCustomerTapped = new Subject<object>();
        public IObservable<object> OnCustomerTapped => _onCustomerTapped;

        /// <summary>
        /// Emits the clicked view itself as the payload.
        /// </summary>
        private readonly Subject<object> _onCustomerDeleteTapped = new Subject<object>();
        public IObservable<object> OnCustomerDeleteTapped => _onCustomerDeleteTapped;

        private readonly Subject<QuoteLineItem> _onLineItemTapped = new Subject<QuoteLineItem>();
        public IObservable<QuoteLineItem> OnLineItemTapped => _onLineItemTapped;

        private readonly Subject<object> _onAddLineItemTapped = new Subject<object>();
        public IObservable<object> OnAddLineItemTapped => _onAddLineItemTapped;

        private TextView _customerBlankTextView;
        private LinearLayout _customerFilledinLinearLayout;
        private TextView _customerIconTextView;

        private TextView _customerNameTextView;
        private TextView _customerStreetTextView;
        private TextView _customerCityStateZipTextView;
        private TextView _customerDeleteTextView;

        private EditText _quoteIdTextView;

        private TextView _totalTextView;
        private RecyclerView _lineItemsRecyclerView;
        private IMenu _menu;

        /// <summary>
        /// Subscription to the click stream of the current adapter; it is replaced each time
        /// BindToView builds a new adapter.
        /// </summary>
        private IDisposable _adapterClickSubject;
        /// <summary>
        /// Subscription to the activity's back-press stream, which exists only between OnResume and
        /// OnPause.
        /// </summary>
        private IDisposable _onBackPressListener;

        #endregion

        /// <summary>
        /// Set by SetQuote; it must be set before any tap handler runs, because BindToModel writes
        /// into it.
        /// </summary>
        private Quote _quote;
        /// <summary>
        /// Cached visibility of the Save item, compared in UpdateSaveMenuOption so the menu is only
        /// touched when visibility actually changes.
        /// </summary>
        private bool _showSave = false;

        // This occurs when the fragment's UI is initiated
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Add the 'Save' button to the toolbar
            HasOptionsMenu = true;
            // attachToRoot is false because the fragment manager attaches the returned view to the
            // container itself.
            return inflater.Inflate(Resource.Layout.fragment_quote_add_edit, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _customerBlankTextView = view.FindViewById<TextView>(Resource.Id.qaeCustomerBlankTextView);
            // Flushes the typed ID into the quote before asking for a customer, so the value
            // survives navigation to the picker.
            _customerBlankTextView.SetOnClickListener(new OnClickListener(v =>
            {
                BindToModel();
                (_onCustomerTapped).OnNext(false);
            }));


            _customerFilledinLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.qaeCustomerFilledInLinearLayout);
            _customerIconTextView = view.FindViewById<TextView>(Resource.Id.qaeCustomerIconTextView);

            _customerNameTextView = view.FindViewById<TextView>(Resource.Id.qaeCustomerNameTextView);
            _customerStreetTextView = view.FindViewById<TextView>(Resource.Id.qaeStreetTextView);
            _customerCityStateZipTextView = view.FindViewById<TextView>(Resource.Id.qaeCityStateZipTextView);

            var customerEditTextView = view.FindViewById<TextView>(Resource.Id.qaeCustomerEditLinearLayout);
            _customerDeleteTextView = view.FindViewById<TextView>(Resource.Id.qaeCustomerDeleteTextView);

            customerEditTextView.SetOnClickListener(new OnClickListener(v =>
            {
                BindToModel();
                (_onCustomerTapped).OnNext(true);
            }));

            _customerDeleteTextView.SetOnClickListener(new OnClickListener(v =>
            {
                BindToModel();
                (_onCustomerDeleteTapped).OnNext(v);
            }));


            _quoteIdTextView = view.FindViewById<EditText>(Resource.Id.qaeQuoteIdTextView);
            // Every edit ends in AfterTextChanged, which re-evaluates whether Save is shown.
            _quoteIdTextView.AddTextChangedListener(this);


            _lineItemsRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.qaeLineItemRecyclerView);

            var layoutManager = new LinearLayoutManager(Context) { Orientation = LinearLayoutManager.Vertical };
            _lineItemsRecyclerView.SetLayoutManager(layoutManager);
            // The divider orientation is taken from the layout manager so the lines run between
            // the stacked rows.
            _lineItemsRecyclerView.AddItemDecoration(new DividerItemDecoration(Context, layoutManager.Orientation));

            var lineItemButton = view.FindViewById<Button>(Resource.Id.qaeAddLineItemTextView);
            lineItemButton.SetOnClickListener(new OnClickListener(v =>
            {
                BindToModel();
                _onAddLineItemTapped.OnNext(v);
            }));

            _totalTextView = view.FindViewById<TextView>(Resource.Id.qaeTotalTextView);

            //Set Localizations
            var headerTextView = view.FindViewById<TextView>(Resource.Id.qaeCustomerHeaderTextView);
            headerTextView.Text = LocalizedStrings.QuoteFor;
            customerEditTextView.Text = LocalizedStrings.EditCustomerDetails;

            var idHeaderTextView = view.FindViewById<TextView>(Resource.Id.qaeIdHeaderTextView);
            idHeaderTextView.Text = LocalizedStrings.QuoteId;
            var lineItemHeaderTextView = view.FindViewById<TextView>(Resource.Id.qaeLineItemHeaderTextView);
            lineItemHeaderTextView.Text = LocalizedStrings.LineItems;
            lineItemButton.Text = LocalizedStrings.LineItem;
            var totalTextView = view.FindViewById<TextView>(Resource.Id.qaeTotalHeaderTextView);
            totalTextView.Text = LocalizedStrings.Total;
        }

        public override void OnPause()
        {
            _onBackPressListener?.Dispose();
            base.OnPause();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Disposing first prevents a second subscription if OnResume runs again without
            // OnPause, which would otherwise send duplicate cancel events.
            _onBackPressListener?.Dispose();
            _onBackPressListener = (Activity as MainActivity).BackPressListener.Subscribe((continueBack) => {
                _onCancelTapped.OnNext(_showSave);
            });
        }

        public override void OnDestroy()
        {
            // Releases both subscriptions and nulls them, so later null-conditional disposals do
            // nothing.
            _adapterClickSubject?.Dispose();
            _adapterClickSubject = null;
            _onBackPressListener?.Dispose();
            _onBackPressListener = null;
            base.OnDestroy();
        }

        // This occurs when the ActionBar soft button is initialized and accessible via the given MenuInflater
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            _menu = menu;
            inflater.Inflate(Resource.Menu.visible_menu, _menu);
            base.OnCreateOptionsMenu(_menu, inflater);

            // Don't show Save by default
            _showSave = false;

            // Because _showSave was just reset to false, a non-empty ID when the menu is recreated
            // makes the computed value differ and the item becomes visible; with an empty ID,
            // nothing is changed and the item keeps its inflated visibility.
            UpdateSaveMenuOption();

            var item = menu.FindItem(Resource.Id.visibleMenuItemSave);
            item.SetTitle(LocalizedStrings.Save);
        }


        // This occurs when an ActionBar button has been selected
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // ID for Save button
            if(item.ItemId == Resource.Id.visibleMenuItemSave)
            {
                BindToModel();
                // Emits the same Quote instance after its ID has been updated from the field.
                _onSaveTapped.OnNext(_quote);
            }

            return false;
        }

        public void ShowDiscardChangesAlert(string header, string body, string cancel, string ok, Action<bool> action)
        {
            // The ok label is passed as the confirming button and cancel as the other; the bool
            // the dialog reports is forwarded to action unchanged.
            Dialogs.Confirm(Context, header, body, ok, (stay) =>
            {
                action.Invoke(stay);
            }, cancel).Show();
        }

        public void SetQuote(Quote quote)
        {
            // Replaces the whole model and re-renders every field from it.
            _quote = quote;
            BindToView();
        }

        public void SetTitle(string title)
        {
            Activity?.RunOnUiThread(() =>
            {
                var baseActivity = Activity as AppCompatActivity;
                baseActivity.SupportActionBar.Title = title;
                baseActivity.SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.abc_ic_ab_back_material);
            });
        }

        public void SetCanRemoveCustomer(bool showRemoveButton)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Gone removes the view from layout instead of leaving an empty gap.
                _customerDeleteTextView.Visibility = showRemoveButton ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        public void NavigateToView(IView view, string tag, string title)
        {
            DismissKeyboard();
            // Closes the keyboard tied to the quote ID field before the new fragment is pushed.
            NavigationHelper.Push(view as DrivenFragment, tag, title);
        }

        /// <summary>
        /// Errors are shown the same way as plain messages, as a short toast.
        /// </summary>
        public override void OnError(string message)
        {
            ShowMessage(message);
        }

        #region ITextWatcherMethods

        public void AfterTextChanged(IEditable s)
        {
            // Only the after-change callback is used; by then the field already holds the final
            // text.
            UpdateSaveMenuOption();
        }

        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {
            // Do nothing
        }

        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {
            // Do nothing
        }
        #endregion ITextWatcherMethods

        private void SetTextViewText(TextView textView, string text)
        {
            textView.Text = text;
            // Null, empty or whitespace text hides the view, so a customer with no street, for
            // example, takes no space.
            textView.Visibility = string.IsNullOrWhiteSpace(text) ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// For example, with an ID of "  ", showSave is false, and with "Q-1" it is true; if the
        /// cached flag already matches, the menu is not searched at all.
        /// </summary>
        private void UpdateSaveMenuOption()
        {
           // Determine whether we should show the Save menu option or not
            var showSave = !(string.IsNullOrWhiteSpace(_quoteIdTextView.Text));

            // If the ActionBar menu is not null and we should change our visibility...
            if (_menu != null && showSave != _showSave)
            {
                // ...locate the Save option item
                var saveMenuItem = _menu.FindItem(Resource.Id.visibleMenuItemSave);

                // Found it?
                if (saveMenuItem != null)
                {
                    // The cache is updated only when the item is found, so a missing item leaves
                    // the flag unchanged and the check repeats on the next edit.
                    _showSave = showSave;  // Cache the value for Save visibility...

                    // ...and update Save visibility in the ActionBar soft button menu
                    Activity?.RunOnUiThread(() =>
                    {
                        saveMenuItem.SetVisible(_showSave);
                    });
                }
            }
        }

        private void BindToModel()
        {
            // Only the ID flows from view to model here; the customer and line items change only
            // through SetQuote.
            _quote.QuoteDisplayId = _quoteIdTextView.Text;
        }

        private void BindToView()
        {
            // The whole render is posted to the UI thread, so SetQuote can be called from any
            // thread.
            Activity?.RunOnUiThread(() =>
            {
                if(_quote.Customer != null)
                {
                    _customerFilledinLinearLayout.Visibility = ViewStates.Visible;
                    _customerBlankTextView.Visibility = ViewStates.Gone;

                    // Commercial customers get the commercial icon; any other type gets the
                    // residential one.
                    _customerIconTextView.Text = _quote.Customer.Type == CustomerType.Commercial ? Resources.GetString(Resource.String.IconCommercial) : Resources.GetString(Resource.String.IconResidential);

                    SetTextViewText(_customerNameTextView, _quote.Customer.CustomerName);
                    SetTextViewText(_customerStreetTextView, _quote.Customer.StreetDisplay);
                    SetTextViewText(_customerCityStateZipTextView, _quote.Customer.CityStateZip);
                }
                else
                {
                    _customerFilledinLinearLayout.Visibility = ViewStates.Gone;
                    _customerBlankTextView.Visibility = ViewStates.Visible;
                }

                // Setting the text fires the text watcher, so Save visibility follows the loaded
                // ID.
                _quoteIdTextView.Text = _quote.QuoteDisplayId;

                // The "n" format uses the current culture's separators with two decimals; for
                // example, a Total of 1234.5 shows as "$1,234.50" under en-US.
                _totalTextView.Text = string.Format("${0:n}", _quote.Total);

                if(_quote.SectionList != null && _quote.SectionList.Count > 0)
                {
                    _lineItemsRecyclerView.Visibility = ViewStates.Visible;
                    // Sections are flattened in order; for example, sections holding 2 and 3 items
                    // become one list of 5.
                    var flatLineItems = _quote.SectionList.SelectMany(s => s.LineItemList);
                    var adapter = new QuoteAddEditLineItemAdapter();
                    adapter.SetLineItems(flatLineItems);
                    _lineItemsRecyclerView.SetAdapter(adapter);
                    // The old subscription is disposed before subscribing to the new adapter, so
                    // taps are forwarded from one adapter only.
                    _adapterClickSubject?.Dispose();
                    _adapterClickSubject = adapter.QuoteLineItemSubject.Subscribe((a) => {
                        _onLineItemTapped.OnNext(a);
                    });
                }
                else
                {
                    _lineItemsRecyclerView.Visibility = ViewStates.Gone;
                }
            });
        }

        private void DismissKeyboard()
        {
            Common.Extensions.DismissKeyboard(_quoteIdTextView, Activity);
        }

        public void PopView(bool isPushedFromCustomerPicker)
        {
            DismissKeyboard();
            // When opened from the customer picker, 2 is passed to Pop so that the picker entry is
            // unwound as well; otherwise a single pop is done.
            if (isPushedFromCustomerPicker)
            {
                NavigationHelper.Pop(2);
            }
            else
            {
                NavigationHelper.Pop();
            }
        }

        public void ShowLoading(string message = null)
        {
        }

        public void HideLoading()
        {
        }
        public void ShowMessage(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                // The toast uses the fragment's Context and is posted to the UI thread so it can
                // be called from any thread.
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }
    }
}
