using System;
using System.Reactive.Subjects;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Droid.Navigation;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.TimeTracking.Quotes;
using VelraNia.Support.Droid.Navigation;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Quotes.QuotesStages
{
    /// <summary>
    /// Edit screen for the text of a requested change. User actions leave through the three
    /// observables, and the presenter drives save-button visibility, the discard prompt and the pop
    /// through the public methods.
    /// </summary>
    public class QuoteRequestedChangesEditFragment : DrivenFragment, IQuoteRequestedChangesEditView
    {
        private readonly Subject<string> _saveTappedSub = new Subject<string>();
        private readonly Subject<bool> _cancelTappedSub = new Subject<bool>();
        private readonly Subject<string> _changesRequestedChangedSub = new Subject<string>();

        private EditText _changesEditText;
        private IMenuItem _saveMenuItem;
        /// <summary>
        /// Remembers the visibility the presenter asked for. ShowSaveButton can run before
        /// OnCreateOptionsMenu has created _saveMenuItem, and OnCreateOptionsMenu applies this
        /// value when the menu is built.
        /// </summary>
        private bool _showSaveButton;
        /// <summary>
        /// Set on the first text change and never cleared in this class. Each back press reports
        /// it, so the presenter can decide whether to offer the discard prompt.
        /// </summary>
        private bool _hasChanges;

        private IDisposable _backTapDisp;

        public IObservable<string> OnSaveTapped => _saveTappedSub;
        public IObservable<bool> OnCancelTapped => _cancelTappedSub;
        public IObservable<string> OnChangesRequestedChanged => _changesRequestedChangedSub;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
            inflater.Inflate(Resource.Layout.fragment_quote_requested_changes_edit, container, false);

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);

            // Without this flag OnCreateOptionsMenu is never called and the save item never
            // exists.
            HasOptionsMenu = true;

            var label = view.FindViewById<TextView>(Resource.Id.requested_changes_label);
            label.Text = LocalizedStrings.ChangesRequested;

            _changesEditText = view.FindViewById<EditText>(Resource.Id.requested_changes_text);
            // Any change to the field sets _hasChanges, including text set from code after this
            // point.
            _changesEditText.TextChanged += OnTextChanged;
            _changesEditText.RequestFocus();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.toolbar_save, menu);

            _saveMenuItem = menu.FindItem(Resource.Id.action_save);
            _saveMenuItem.SetTitle(LocalizedStrings.Save);
            _saveMenuItem.SetVisible(_showSaveButton);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_save)
            {
                _saveTappedSub.OnNext(_changesEditText.Text);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnResume()
        {
            base.OnResume();

            // OnResume can run many times for one view. Disposing first keeps exactly one
            // back-press subscription, so one back press gives one cancel event.
            _backTapDisp?.Dispose();
            // The continueBack value is ignored; every back press emits the current _hasChanges
            // instead. If the activity is not an IActivityNavigation, the result is null and back
            // is not intercepted.
            _backTapDisp = (Activity as IActivityNavigation)?.BackPressListener?.Subscribe(continueBack =>
            {
                _cancelTappedSub.OnNext(_hasChanges);
            });
        }

        protected override void OnViewCompleted()
        {
            // Dropping the subscription here stops back presses on later screens from reaching
            // this fragment's cancel stream.
            _backTapDisp?.Dispose();
            _backTapDisp = null;

            base.OnViewCompleted();
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            _hasChanges = true;
            _changesRequestedChangedSub.OnNext(_changesEditText.Text);
        }

        public void PopView()
        {
            Activity?.RunOnUiThread(() =>
            {
                // The keyboard is dismissed before the pop, while the edit text still belongs to
                // the activity's window.
                Common.Extensions.DismissKeyboard(_changesEditText, Activity);
                NavigationHelper.Pop();
            });
        }

        public void ShowDiscardChangesAlert(string header, string body, string cancel, string ok, Action<bool> action)
        {
            Activity?.RunOnUiThread(() =>
            {
                Dialogs.Confirm(Context, header, body, ok, stay =>
                {
                    action.Invoke(stay);

                }, cancel).Show();
            });
        }

        public void ShowSaveButton(bool show)
        {
            Activity?.RunOnUiThread(() =>
            {
                _showSaveButton = show;
                // _saveMenuItem is null until the menu is created. In that case only
                // _showSaveButton is stored, and OnCreateOptionsMenu applies it.
                _saveMenuItem?.SetVisible(show);
            });
        }

        public override void OnError(string message) =>
            Activity?.RunOnUiThread(() => Toast.MakeText(Context, message, ToastLength.Short).Show());
    }
}
