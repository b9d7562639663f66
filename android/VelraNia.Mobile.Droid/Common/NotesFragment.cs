/*
 * Shows notes text that is read-only with clickable links until the pencil button switches it into
 * editing, and tracks whether the visible text differs from the last saved copy. The starting text
 * arrives through the fragment arguments, becomes the saved baseline in _notes, and is replaced
 * only when the toolbar Save item is chosen; the text watcher recomputes _hasChanges after every
 * edit. Editing mode is marked by the EditText being focusable, which the fab handler,
 * OnCreateOptionsMenu and SetEditEnabled all rely on.
 */
using System;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using VelraNia.Mobile.Core;
using VelraNia.Support.Droid;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.TextField;
using AndroidFragment = AndroidX.Fragment.App.Fragment;

namespace VelraNia.Mobile.Droid.Common
{
    public class NotesFragment : AndroidFragment, ITextWatcher
    {
        private const string NotesKey = "notes";

        private EditText notesText;
        private TextView counterText;
        private FloatingActionButton fab;
        private TextInputLayout inputLayout;
        private AppCompatActivity activity;
        
        /// <summary>
        /// The last saved notes, returned by Notes; typed text reaches it only through the Save
        /// action.
        /// </summary>
        private string _notes;
        private bool _hasChanges;

        public bool HasChanges => _hasChanges;
        public string Notes => _notes;

        /// <summary>
        /// Keeping the text in Arguments lets the fragment framework hand it back when the fragment
        /// is recreated.
        /// </summary>
        public static NotesFragment CreateInstance(string notes)
        {
            var args = new Bundle();
            args.PutString(NotesKey, notes);
            return new NotesFragment { Arguments = args };
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Needed for this fragment to receive OnCreateOptionsMenu and OnOptionsItemSelected
            // calls.
            HasOptionsMenu = true;
            return inflater.Inflate(Resource.Layout.fragment_timeclock_notes, container, false);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _notes = Arguments.GetString(NotesKey);
            notesText = view.FindViewById<EditText>(Resource.Id.notesText);
            fab = view.FindViewById<FloatingActionButton>(Resource.Id.notes_fab);
            inputLayout = view.FindViewById<TextInputLayout>(Resource.Id.notes_text_input_layout);
            counterText = view.FindViewById<TextView>(Resource.Id.notes_text_counter);
            activity = (AppCompatActivity) Activity;
            
            // The watcher is attached before the text is set, so setting it fires AfterTextChanged
            // once; the text then equals _notes, so HasChanges stays false and the counter gets
            // its first value.
            notesText.AddTextChangedListener(this);
            notesText.Text = _notes;
            notesText.LinksClickable = true;
            notesText.AutoLinkMask = MatchOptions.All;
            notesText.MovementMethod = LinkMovementMethod.Instance;
            Linkify.AddLinks(notesText,  MatchOptions.All);
            notesText.Enabled = true;
            notesText.Clickable = true;
            // Starts in read mode: the text cannot take focus, so taps follow links instead of
            // placing a cursor.
            SetEditEnabled(false);

            fab.Click += (s, e) =>
            {
                // Already editing; another tap does nothing.
                if (notesText.Focusable && notesText.FocusableInTouchMode)
                    return;

                SetEditEnabled(true);
                
                inputLayout.Hint = "Write your notes here.";
                inputLayout.HintAnimationEnabled = true;
                notesText.RequestFocus();
                notesText.RequestLayout();
                // Puts the cursor after the last character.
                notesText.SetSelection(notesText.Length());

                fab.Hide();
                // Rebuilds the toolbar menu so the Save item appears now that the text is
                // focusable.
                Activity.InvalidateOptionsMenu();
                
                counterText.Visibility = ViewStates.Visible;

                var imm = (InputMethodManager)Activity.Application.GetSystemService(Android.Content.Context.InputMethodService);
                imm.ShowSoftInput(notesText, ShowFlags.Forced);
                imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
            };
        }

        void ITextWatcher.AfterTextChanged(IEditable s)
        {
            // Nulls count as empty text, so a null baseline against an empty field is not a
            // change.
            _hasChanges = !(_notes ?? string.Empty).Equals(notesText.Text ?? string.Empty);
            counterText.Text = SetCounter(notesText.Length());
            Linkify.AddLinks(s, MatchOptions.All);
        }

        private string SetCounter(int length)
        {
            // Shows the current length against the fixed 2000, e.g. 15 characters gives "15/2000
            // characters remaining".
            return $"{length}/2000 characters remaining";
        }

        void ITextWatcher.BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        { }

        void ITextWatcher.OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        { }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            
            // Save is offered only while editing, judged by the Focusable flag that SetEditEnabled
            // sets.
            if(notesText.Focusable)
                inflater.Inflate(Resource.Menu.toolbar_save, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_save)
            {
                fab.Show();
                
                SetEditEnabled(false);
                Activity.InvalidateOptionsMenu();
                counterText.Visibility = ViewStates.Gone;
                inputLayout.Hint = "Tap the pencil button to start writing";
                
                var inputManager = (InputMethodManager)Activity.Application.GetSystemService(Android.Content.Context.InputMethodService);
                inputManager.HideSoftInputFromWindow(notesText.WindowToken, HideSoftInputFlags.None);

                // Commits the edited text as the new baseline, which is what the activity returns,
                // and clears the unsaved flag.
                _notes = notesText.Text;
                _hasChanges = false;
                
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnPause()
        {
            base.OnPause();
            
            // Hides the keyboard whenever the fragment pauses, e.g. on switching tabs or leaving.
            var inputManager = (InputMethodManager)Activity.Application.GetSystemService(Android.Content.Context.InputMethodService);
            inputManager.HideSoftInputFromWindow(notesText.WindowToken, HideSoftInputFlags.None);
        }

        private void SetEditEnabled(bool isEnabled)
        {
            notesText.Focusable = isEnabled;
            notesText.FocusableInTouchMode = isEnabled;
        }
    }
}
