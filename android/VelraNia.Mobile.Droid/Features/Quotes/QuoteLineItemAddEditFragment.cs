/*
 * Screen for adding or editing one quote line item, with five text fields: item, description,
 * quantity, rate and total. OnCreateView inflates the layout and turns on the options menu, and
 * OnViewReady looks up the fields and sets localized labels. Field edits leave as Rx observables.
 * Quantity, rate and total are throttled so that only settled values emit. Other parties drive the
 * screen through the view methods: they load an item, push computed values, lock fields, toggle
 * the save and remove buttons, and pop the screen. A save tap hides the button, waits, copies the
 * fields into _quoteLineItem and emits it. A back press emits a cancel carrying whether save is
 * showing.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.Views;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Extensions;
using View = Android.Views.View;
using AndroidX.CoordinatorLayout.Widget;
using VelraNia.Mobile.UI.Quotes.LineItem;

namespace VelraNia.Mobile.Droid.Features.Quotes
{
    public class QuoteLineItemAddEditFragment : DrivenFragment, IQuoteLineItemAddEditView
    {
        /// <summary>
        /// Backing subjects for the three button events. Only this class can push into them, and
        /// callers see them as plain observables.
        /// </summary>
        private readonly Subject<QuoteLineItem> _onSaveTapped = new Subject<QuoteLineItem>();
        private readonly Subject<bool> _onCancelTapped = new Subject<bool>();
        private readonly Subject<QuoteLineItem> _onRemoveTapped = new Subject<QuoteLineItem>();

        public IObservable<QuoteLineItem> OnSaveTapped => _onSaveTapped;
        public IObservable<bool> OnCancelTapped => _onCancelTapped;
        public IObservable<QuoteLineItem> OnRemoveTapped => _onRemoveTapped;
        /// <summary>
        /// Each read builds a new observable, so every subscriber attaches its own AfterTextChanged
        /// handler.
        /// </summary>
        public IObservable<string> OnItemChanged => ItemTextObservable();
        public IObservable<string> OnDescriptionChanged => DescriptionTextObservable();
        public IObservable<string> OnQuantityChanged => QuantityTextObservable();
        public IObservable<string> OnRateChanged => RateTextObservable();
        public IObservable<string> OnTotalChanged => TotalTextObservable();

        /// <summary>
        /// Back-press subscription, held only while the fragment is resumed.
        /// </summary>
        private IDisposable _onBackPressListener;
        private IMenu _menu;
        /// <summary>
        /// Item being edited. BindToModel writes into this same instance, and the save and remove
        /// events emit it.
        /// </summary>
        private QuoteLineItem _quoteLineItem;
        /// <summary>
        /// Last visibility applied to the save menu item. It is also sent as the cancel value on a
        /// back press.
        /// </summary>
        private bool _showSave;
        private EditText _itemEditText;
        private EditText _descriptionEditText;
        private EditText _quantityEditText;
        private EditText _rateEditText;
        private EditText _totalEditText;
        private Button _remove_line_item_button;
        /// <summary>
        /// Throttle window for the numeric fields and the wait before a save is emitted.
        /// </summary>
        private const int MillisecondsDelay = 500;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            HasOptionsMenu = true;
            return inflater.Inflate(Resource.Layout.view_add_edit_line_item, container, false);
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _itemEditText = view.FindViewById<EditText>(Resource.Id.itemEditText);
            _descriptionEditText = view.FindViewById<EditText>(Resource.Id.descriptionEditText);
            _quantityEditText = view.FindViewById<EditText>(Resource.Id.quantityEditText);
            _rateEditText = view.FindViewById<EditText>(Resource.Id.rateEditText);
            _totalEditText = view.FindViewById<EditText>(Resource.Id.totalEditText);

            _remove_line_item_button = view.FindViewById<Button>(Resource.Id.remove_line_item_button);
            // Emits whatever _quoteLineItem holds at tap time. That is null if SetQuoteLineItem
            // has not run yet.
            _remove_line_item_button.SetOnClickListener(new OnClickListener(_ => _onRemoveTapped.OnNext(_quoteLineItem)));


            TextView lineItemLabel = view.FindViewById<TextView>(Resource.Id.lineItemLabel);
            lineItemLabel.Text = LocalizedStrings.LineItem;

            TextView itemLabel = view.FindViewById<TextView>(Resource.Id.itemLabel);
            itemLabel.Text = LocalizedStrings.Item;

            TextView descriptionLabel = view.FindViewById<TextView>(Resource.Id.descriptionLabel);
            descriptionLabel.Text = LocalizedStrings.Description;

            TextView totalLabel = view.FindViewById<TextView>(Resource.Id.totalLabel);
            totalLabel.Text = LocalizedStrings.Total;

            TextView quantityLabel = view.FindViewById<TextView>(Resource.Id.quantityLabel);
            quantityLabel.Text = LocalizedStrings.Quantity;

            TextView rateLabel = view.FindViewById<TextView>(Resource.Id.rateLabel);
            rateLabel.Text = LocalizedStrings.Rate;

            TextView dollarRateSignTextView = view.FindViewById<TextView>(Resource.Id.dollarRateSignTextView);
            dollarRateSignTextView.Text = LocalizedStrings.DollarSign;

            TextView totalUnderRateLabel = view.FindViewById<TextView>(Resource.Id.totalUnderRateLabel);
            totalUnderRateLabel.Text = LocalizedStrings.Total;

            TextView dollarTotalSignTextView = view.FindViewById<TextView>(Resource.Id.dollarTotalSignTextView);
            dollarTotalSignTextView.Text = LocalizedStrings.DollarSign;

            _remove_line_item_button.Text = LocalizedStrings.RemoveLineItem;

        }

        public IObservable<string> ItemTextObservable()
        {
            // The handler attaches when the observable is subscribed, which dereferences
            // _itemEditText. Subscribe only after OnViewReady. The emitted value is the field's
            // current text, not the event arguments. ObserveOn uses the SynchronizationContext
            // that is current when this method runs.
            return Observable.FromEventPattern<EventHandler<AfterTextChangedEventArgs>, AfterTextChangedEventArgs>(
                h => _itemEditText.AfterTextChanged += h,
                h => _itemEditText.AfterTextChanged -= h)
                .Select(x => _itemEditText.Text)
                .ObserveOn(SynchronizationContext.Current);
        }

        public IObservable<string> DescriptionTextObservable()
        {
            return Observable.FromEventPattern<EventHandler<AfterTextChangedEventArgs>, AfterTextChangedEventArgs>(
                h => _descriptionEditText.AfterTextChanged += h,
                h => _descriptionEditText.AfterTextChanged -= h)
                .Select(x => _descriptionEditText.Text)
                .ObserveOn(SynchronizationContext.Current);
        }

        public IObservable<string> QuantityTextObservable()
        {
            return Observable.FromEventPattern<EventHandler<AfterTextChangedEventArgs>, AfterTextChangedEventArgs>(
                h => _quantityEditText.AfterTextChanged += h,
                h => _quantityEditText.AfterTextChanged -= h)
                .Select(x => _quantityEditText.Text)
                .Throttle(TimeSpan.FromMilliseconds(MillisecondsDelay))
                .ObserveOn(SynchronizationContext.Current);
        }

        public IObservable<string> RateTextObservable()
        {
            return Observable.FromEventPattern<EventHandler<AfterTextChangedEventArgs>, AfterTextChangedEventArgs>(
                h => _rateEditText.AfterTextChanged += h,
                h => _rateEditText.AfterTextChanged -= h)
                .Select(x => _rateEditText.Text)
                .Throttle(TimeSpan.FromMilliseconds(MillisecondsDelay))
                .ObserveOn(SynchronizationContext.Current);
        }

        public IObservable<string> TotalTextObservable()
        {
            return Observable.FromEventPattern<EventHandler<AfterTextChangedEventArgs>, AfterTextChangedEventArgs>(
                h => _totalEditText.AfterTextChanged += h,
                h => _totalEditText.AfterTextChanged -= h)
                .Select(x => _totalEditText.Text)
                .Throttle(TimeSpan.FromMilliseconds(MillisecondsDelay))
                .ObserveOn(SynchronizationContext.Current);
        }

        public override void OnResume()
        {
            base.OnResume();

            // Drops any earlier subscription first, so repeated resumes never stack handlers.
            _onBackPressListener?.Dispose();
            _onBackPressListener = (Activity as MainActivity)
                .BackPressListener
                .Subscribe(continueBack =>
                {
                    // The continueBack value is ignored. Each back press reports whether save is
                    // currently showing.
                    _onCancelTapped.OnNext(_showSave);
                });
        }


        public override void OnPause()
        {
            base.OnPause();
            // The reference is kept here and disposed again on the next resume or on destroy.
            _onBackPressListener?.Dispose();
        }

        public override void OnDestroy()
        {
            _onBackPressListener?.Dispose();
            _onBackPressListener = null;
            base.OnDestroy();
        }

        public override void OnError(string message)
        {
            ShowMessage(message);
        }


        public void PopView()
        {
            // Hides the soft keyboard before popping one entry off the navigation stack.
            _itemEditText.DismissKeyboard(Activity);
            NavigationHelper.Pop(1);

        }

        public void SetQuoteLineItem(QuoteLineItem quoteLineItem)
        {
            _quoteLineItem = quoteLineItem;
            BindToView();
        }

        public void ShowDiscardChangesAlert(string header, string body, string cancel, string ok, Action<bool> action)
        {
            // Dialogs.Confirm takes ok as the confirming label and cancel as the last argument.
            // Its boolean result is passed straight to action.
            Dialogs.Confirm(Context, header, body, ok, stay =>
            {
                action(stay);

            }, cancel).Show();
        }

        public void SetTitle(string title)
        {
            Activity?.RunOnUiThread(() =>
            {
                var activity = Activity as AndroidX.AppCompat.App.AppCompatActivity;
                activity.SupportActionBar.Title = title;
                // Replaces the up arrow with a close icon.
                activity.SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.icon_close_small);
            });
        }

        public void ShowSaveButton(bool state)
        {

            // Nothing changes until the menu exists and the requested state differs from the last
            // applied one. _showSave updates only when the save item is found.
            if (_menu != null && state != _showSave)
            {

                var saveMenuItem = _menu.FindItem(Resource.Id.add_edit_line_item_save_menu_button);
                if (saveMenuItem != null)
                {
                    saveMenuItem.SetTitle(LocalizedStrings.Save);
                    _showSave = state;
                    Activity?.RunOnUiThread(() =>
                    {
                        saveMenuItem.SetVisible(_showSave);
                    });
                }

            }
        }


        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            _menu = menu;
            inflater.Inflate(Resource.Menu.menu_save, _menu);
            base.OnCreateOptionsMenu(_menu, inflater);
            // A new menu records save as hidden, so a later ShowSaveButton(true) passes the guard
            // and shows the item.
            _showSave = false;
            ShowSaveButton(_showSave);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.add_edit_line_item_save_menu_button)
            {
                // Hiding save first takes the button away while the delayed save is pending.
                ShowSaveButton(false);

                Task.Run(async () =>
                {
                    // The wait equals the throttle window of the quantity, rate and total fields.
                    await Task.Delay(MillisecondsDelay);
                    Activity?.RunOnUiThread(() =>
                    {
                        // Android runs RunOnUiThread work at once when already on the UI thread.
                        // So BindToModel fills _quoteLineItem before OnNext emits it.
                        BindToModel();
                        _onSaveTapped.OnNext(_quoteLineItem);
                    });
                });
            }
            // Returns false for every item, save included, so the selection is not reported as
            // consumed.
            return false;
        }

        private void BindToModel()
        {
            Activity?.RunOnUiThread(() =>
            {
                _quoteLineItem.Title = _itemEditText.Text;
                _quoteLineItem.Description = _descriptionEditText.Text;
                // Numeric fields are converted with ToNullableDecimal. Title and description are
                // copied as raw text.
                _quoteLineItem.Quantity = _quantityEditText.Text.ToNullableDecimal();
                _quoteLineItem.Rate = _rateEditText.Text.ToNullableDecimal();
                _quoteLineItem.Total = _totalEditText.Text.ToNullableDecimal();
            });

        }

        private void BindToView()
        {
            Activity?.RunOnUiThread(() =>
            {
                // Setting Text raises AfterTextChanged, so loading an item also fires the change
                // observables. _quoteLineItem must be set before this runs.
                _itemEditText.Text = _quoteLineItem.Title;
                _descriptionEditText.Text = _quoteLineItem.Description;
                // Decimals are written with the current culture's ToString. A missing value leaves
                // the field empty.
                _quantityEditText.Text = _quoteLineItem.Quantity.HasValue ? _quoteLineItem.Quantity.Value.ToString() : string.Empty;
                _rateEditText.Text = _quoteLineItem.Rate.HasValue ? _quoteLineItem.Rate.Value.ToString() : string.Empty;
                _totalEditText.Text = _quoteLineItem.Total.HasValue ? _quoteLineItem.Total.Value.ToString() : string.Empty;
            });
        }

        public void ShowRemoveLineItemButton(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                var state = show ? ViewStates.Visible : ViewStates.Gone;
                _remove_line_item_button.Visibility = state;
            });

        }

        public void ShowMessage(string message)
        {
            Activity?.RunOnUiThread(() =>
            {
                Toast.MakeText(Context, message, ToastLength.Short).Show();
            });
        }

        public bool AtLeastOneFieldHasValue()
        {
            // Checks with IsNullOrEmpty, so a field holding only spaces counts as having a value.
            return !string.IsNullOrEmpty(_itemEditText.Text)
                   || !string.IsNullOrEmpty(_descriptionEditText.Text)
                   || !string.IsNullOrEmpty(_quantityEditText.Text)
                   || !string.IsNullOrEmpty(_rateEditText.Text)
                   || !string.IsNullOrEmpty(_totalEditText.Text);
        }

        public void ShowQuantityResult(string quantityResult)
        {
            Activity?.RunOnUiThread(() =>
            {
                // Writing here also raises AfterTextChanged. After the throttle window,
                // subscribers to OnQuantityChanged receive this value. The rate and total setters
                // below behave the same way.
                _quantityEditText.Text = quantityResult;
            });
        }
        public void ShowRateResult(string rateResult)
        {
            Activity?.RunOnUiThread(() =>
            {
                _rateEditText.Text = rateResult;
            });
        }
        public void ShowTotalResult(string totalResult)
        {
            Activity?.RunOnUiThread(() =>
            {
                _totalEditText.Text = totalResult;
            });
        }

        public string GetQuantityText()
        {
            // Reads the field directly, unlike the setters, which go through RunOnUiThread.
            return _quantityEditText.Text;
        }

        public string GetRateText()
        {
            return _rateEditText.Text;
        }

        public string GetTotalText()
        {
            return _totalEditText.Text;
        }

        public void EnableAllFields()
        {
            Activity?.RunOnUiThread(() =>
            {
                // Re-enables all five fields, so a caller can reset and then lock individual
                // fields with the Disable methods.
                _itemEditText.Enabled = true;
                _descriptionEditText.Enabled = true;
                _quantityEditText.Enabled = true;
                _rateEditText.Enabled = true;
                _totalEditText.Enabled = true;
            });
        }

        public void DisableItemField()
        {
            Activity?.RunOnUiThread(() =>
            {
                _itemEditText.Enabled = false;
            });
        }

        public void DisableDescriptionField()
        {
            Activity?.RunOnUiThread(() =>
            {
                _descriptionEditText.Enabled = false;
            });
        }

        public void DisableQuantityField()
        {
            Activity?.RunOnUiThread(() =>
            {
                _quantityEditText.Enabled = false;
            });
        }

        public void DisableRateField()
        {
            Activity?.RunOnUiThread(() =>
            {
                _rateEditText.Enabled = false;
            });
        }

        public void DisableTotalField()
        {
            Activity?.RunOnUiThread(() =>
            {
                _totalEditText.Enabled = false;
            });
        }
    }
}
