/*
 * Lets the user read and edit a note in either a read mode or an editing mode, and reports user
 * actions as observables rather than acting on them. The FAB emits InEditingMode true, and each
 * text change emits NotesChanged. The save menu item emits NotesEditingDone and then InEditingMode
 * false, and a back press emits CancelTapped with the current text. The mode itself changes only
 * when ShowEditingModeOptions or ShowNotEditingModeOptions is called. The text view's focusable
 * flag doubles as the mode flag that OnCreateOptionsMenu reads.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Text.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.TimeTracking.Notes;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.TextField;
using System.Reactive.Subjects;

namespace VelraNia.Mobile.Droid.Features.TimeTracking.Notes
{
    public class NotesEditFragment : DrivenFragment, INotesView
    {
        private readonly Subject<bool> _inEditingModeSub = new Subject<bool>();
        private readonly Subject<object> _backTapSub = new Subject<object>();
        private readonly Subject<string> _cancelTapSub = new Subject<string>();
        private readonly Subject<string> _notesChangedSub = new Subject<string>();
        private readonly Subject<string> _notesEditingDoneSub = new Subject<string>();

        /// <summary>
        /// Text captured in OnPause and written back in OnResume when it is non-empty, so unsaved
        /// typing survives the fragment leaving the foreground.
        /// </summary>
        private string _notes_temp_text;
        /// <summary>
        /// Set by ShowEditButton. When it is true, ShowCancelButton leaves the FAB exactly as
        /// ShowEditButton left it.
        /// </summary>
        private bool _isReadOnly;

        private EditText _notesTextView;
        private TextView _counterTextView;
        private FloatingActionButton _fabBtn;
        private TextInputLayout _inputLayout;
        /// <summary>
        /// Subscription to the activity's back-press stream. Null means not subscribed, which
        /// OnResume checks so it can resubscribe after OnStop disposed it.
        /// </summary>
        private IDisposable _backTappedObs;

        public IObservable<bool> InEditingMode => _inEditingModeSub;

        public IObservable<object> BackTapped => _backTapSub;

        public IObservable<string> CancelTapped => _cancelTapSub;

        public IObservable<string> NotesChanged => _notesChangedSub;

        public IObservable<string> NotesEditingDone => _notesEditingDoneSub;

        public override void OnStop()
        {
            _backTappedObs?.Dispose();
            _backTappedObs = null;
            _notesTextView.DismissKeyboard(Activity);
            base.OnStop();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            this.InjectProperties();
            
            // Disposing any earlier subscription first keeps a recreated view from handling each
            // back press twice.
            _backTappedObs?.Dispose();
            _backTappedObs = ((MainActivity)Activity).BackPressListener.Subscribe(OnBackNav);
            HasOptionsMenu = true;
            return inflater.Inflate(Resource.Layout.notesedit_fragment, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            _notesTextView = view.FindViewById<EditText>(Resource.Id.notes);
            _fabBtn = view.FindViewById<FloatingActionButton>(Resource.Id.notesFAB);
            _inputLayout = view.FindViewById<TextInputLayout>(Resource.Id.notesTextInputLayout);
            _counterTextView = view.FindViewById<TextView>(Resource.Id.editText_counter);
            _notesTextView.LinksClickable = true;
            _notesTextView.AutoLinkMask = MatchOptions.All;
            _notesTextView.MovementMethod = LinkMovementMethod.Instance;
            Linkify.AddLinks(_notesTextView, MatchOptions.All);

            // The screen starts in read mode, with the text view not focusable, so
            // OnCreateOptionsMenu adds no save item.
            ShowNotEditingModeOptions();

            _fabBtn.Click += (s, e) =>
            {
                _inEditingModeSub.OnNext(true);
            };
            
            _notesTextView.TextChanged += (sender, e) =>
            {
                _notesChangedSub.OnNext(_notesTextView.Text);
            };
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            // Focusable is set only through SetTextViewEnabled, so the save item exists only in
            // editing mode. Both mode methods call InvalidateOptionsMenu after changing the flag
            // so that this method runs again.
            if (_notesTextView.Focusable)
            {
                inflater.Inflate(Resource.Menu.common_menu, menu);
                IMenuItem saveBtn = menu.FindItem(Resource.Id.save);
                saveBtn.SetTitle(LocalizedStrings.Save);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.save)
            {
                // Keeps the view focusable, reports the text, and then signals the end of editing.
                // The keyboard and read mode are left to a later ShowNotEditingModeOptions call.
                SetTextViewEnabled(true);
                _notesEditingDoneSub.OnNext(_notesTextView.Text);
                _inEditingModeSub.OnNext(false);
                _counterTextView.Visibility = ViewStates.Gone;
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnPause(){
            _notes_temp_text = _notesTextView.Text;
            base.OnPause();
        }

        public override void OnResume(){
            base.OnResume();
            if (_backTappedObs == null) _backTappedObs = ((MainActivity)Activity).BackPressListener.Subscribe(OnBackNav);
            // Empty captured text is not written back, leaving whatever text the view already
            // holds.
            if (!String.IsNullOrEmpty(_notes_temp_text)){
                _notesTextView.Text = _notes_temp_text;
            }
        }

        public override void OnError(string message)
        {
            Toast.MakeText(Context, message, ToastLength.Short).Show();
        }

        public void PopView()
        {
            ((MainActivity)Activity).BackNavInterceptor(true);
        }

        public void SetNotes(string notes)
        {
            Activity.RunOnUiThread(() => { _notesTextView.Text = notes; });
        }

        public void ShowCancelButton(bool showCancel)
        {
            Activity.RunOnUiThread(() =>
            {
                //Dont change Cancel button if note is ReadOnly
                if (!_isReadOnly)
                {
                    // While a cancel option is shown, the FAB is hidden; otherwise it is brought
                    // back through the FadeIn extension.
                    if (showCancel)
                    {
                        _fabBtn.Hide();
                    }
                    else
                    {
                        _fabBtn.FadeIn(1000, 100);
                    }
                }
            });
        }

        public void ShowDiscardChangesAlert(string header, string body, string cancel, string ok, Action<bool> action)
        {
            // The dialog's boolean result is passed to action unchanged; its meaning is set by
            // Dialogs.Confirm.
            Dialogs.Confirm(Context, header, body, ok, (bool stay) => { action(stay); }, cancel).Show();
        }

        public void ShowEditingModeOptions()
        {
            Activity.RunOnUiThread(() =>
            {
                SetTextViewEnabled(true);
                _inputLayout.Hint = LocalizedStrings.WriteYourNotesHere;
                _inputLayout.HintAnimationEnabled = true;
                _notesTextView.RequestFocus();
                _notesTextView.RequestLayout();
                // Placing the cursor after the last character lets the user continue at the end of
                // the existing note.
                _notesTextView.SetSelection(_notesTextView.Length());
                Activity.InvalidateOptionsMenu();
                _counterTextView.Visibility = ViewStates.Visible;
                // The soft keyboard is shown with the Forced flag so it appears as soon as editing
                // mode starts.
                InputMethodManager imm = (InputMethodManager) Activity.Application.GetSystemService(Context.InputMethodService);
                imm.ShowSoftInput(_notesTextView, ShowFlags.Forced);
                imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
            });
        }

        public void ShowNotEditingModeOptions()
        {
            Activity.RunOnUiThread(() =>
            {
                SetTextViewEnabled(false);
                Activity.InvalidateOptionsMenu();
                _notesTextView.DismissKeyboard(Activity);
            });
        }

        public void SetNotesLength(string notesLengthString)
        {
            Activity.RunOnUiThread(() => _counterTextView.Text = notesLengthString);
        }

        public void SetNotesLengthLimit(int notesLengthLimit)
        {
            // Replaces every existing input filter on the view with a single length filter, so
            // input beyond notesLengthLimit characters is rejected. Unlike most methods here, it
            // does not switch to the UI thread.
            _notesTextView.SetFilters(new IInputFilter[] {new InputFilterLengthFilter(notesLengthLimit)});
        }

        public void ShowEditButton(bool canEditNotes)
        {
            Activity.RunOnUiThread(() =>
            {
                // Read-only whenever editing is not allowed. In that case the FAB is removed and
                // the hint is left unchanged.
                _isReadOnly = !canEditNotes;
                if (canEditNotes)
                {
                    _inputLayout.Hint = LocalizedStrings.TapThePencilButtonToStartWriting;
                    _fabBtn.SetVisibility(ViewStates.Visible);
                    return;
                }

                _fabBtn.SetVisibility(ViewStates.Gone);
            });
        }

        public void ShowLoading() { }

        public void HideLoading() { }

        private void SetTextViewEnabled(bool enabled)
        {
            _notesTextView.Focusable = enabled;
            _notesTextView.FocusableInTouchMode = enabled;
        }

        private void OnBackNav(object sender)
        {
            // A back press does not leave the screen by itself. It reports the current text, and
            // subscribers decide whether to call PopView, possibly after ShowDiscardChangesAlert.
            _cancelTapSub.OnNext(_notesTextView.Text);
        }
    }
}
