/*
 * Lets a kiosk user edit a notes text, with a character counter against 2000 and links detected as
 * they type. The starting text comes from the constructor or, after recreation, from the arguments
 * bundle. Save hands the edited text to the registered IOnNotesSavedListener, Discard restores the
 * starting text, and either click pops the fragment. While the view exists the window leaves
 * fullscreen, and OnDestroyView turns fullscreen back on.
 */
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI;
using System.Threading.Tasks;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace VelraNia.Mobile.Droid.Features.Kiosk
{
    public class KioskNoteEditFragment : KioskBaseFragment, ITextWatcher, View.IOnClickListener
    {
        /// <summary>
        /// Set only by the two-argument constructor. With the parameterless constructor, both this
        /// and _kioskActivity stay null.
        /// </summary>
        private readonly string _notes;
        private readonly KioskActivity _kioskActivity;
        private const string NotesKey = "notes";

        /// <summary>
        /// Falls back to the arguments bundle when the field is null, for example when the fragment
        /// was rebuilt through the parameterless constructor.
        /// </summary>
        private string Notes => _notes ?? Arguments?.GetString(NotesKey);

        private LinearLayout saveButton;
        private LinearLayout cancelButton;
        private EditText notesText;
        private TextView counterText;

        /// <summary>
        /// May be null. Save then only pops the fragment and does not report the text.
        /// </summary>
        IOnNotesSavedListener _listener;

        public void SetOnNotesSavedListener(IOnNotesSavedListener listener)
        {
            _listener = listener;
        }

        protected override int GetLayoutId()
        {
            return Droid.Resource.Layout.fragment_kiosk_note_edit;
        }

        public KioskNoteEditFragment()
        {
        }

        /// <summary>
        /// The notes are kept both in the field and in the arguments, so the text is still
        /// available if the fragment is recreated without this constructor.
        /// </summary>
        public KioskNoteEditFragment(string notes, KioskActivity kioskActivity)
        {
            _notes = notes;
            _kioskActivity = kioskActivity;
            var args = new Bundle();
            args.PutString(NotesKey, notes);
            Arguments = args;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_kiosk_note_edit, container, false);
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Leaves fullscreen while the editor is shown. OnDestroyView reverses both flags.
            Activity.Window.AddFlags(WindowManagerFlags.ForceNotFullscreen);
            Activity.Window.ClearFlags(WindowManagerFlags.Fullscreen);

            notesText = view.FindViewById<EditText>(Droid.Resource.Id.NotesEditText);
            counterText = view.FindViewById<TextView>(Droid.Resource.Id.CounterTextView);

            saveButton = view.FindViewById<LinearLayout>(Droid.Resource.Id.saveButton);
            cancelButton = view.FindViewById<LinearLayout>(Droid.Resource.Id.cancelButton);

            notesText.AddTextChangedListener(this);
            saveButton.SetOnClickListener(this);
            cancelButton.SetOnClickListener(this);

            // Set after the text watcher is attached, so AfterTextChanged fills the counter right
            // away.
            notesText.Text = Notes;
            notesText.LinksClickable = true;
            notesText.AutoLinkMask = MatchOptions.All;
            notesText.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
            Linkify.AddLinks(notesText, MatchOptions.All);

            notesText.RequestFocus();
            notesText.RequestLayout();
            // Places the cursor after the last character.
            notesText.SetSelection(notesText.Length());

            counterText.Visibility = ViewStates.Visible;

            var keyboard = (InputMethodManager)Activity.Application.GetSystemService(Android.Content.Context.InputMethodService);
            keyboard.ShowSoftInput(notesText, ShowFlags.Forced);
            // Forces the soft keyboard up so typing can start without tapping the field.
            keyboard.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);

            var discardTextView = view.FindViewById<TextView>(Droid.Resource.Id.discardTextView);
            discardTextView.Text = LocalizedStrings.Discard;
            var saveTextView = view.FindViewById<TextView>(Droid.Resource.Id.saveTextView);
            saveTextView.Text = LocalizedStrings.Save;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            Activity.Window.AddFlags(WindowManagerFlags.Fullscreen);
            Activity.Window.ClearFlags(WindowManagerFlags.ForceNotFullscreen);
        }

        private string SetCounter(int length)
        {
            // Passes the current length and the fixed 2000 as the two format values.
            return string.Format(LocalizedStrings.IntSlashIntCharactersRemaining, length, 2000);
        }

        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {
        }

        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {
        }

        public void AfterTextChanged(IEditable s)
        {
            counterText.Text = SetCounter(notesText.Length());
            // Runs link detection again on the edited text, so newly typed web addresses, e-mail
            // addresses and phone numbers become links.
            Linkify.AddLinks(s, MatchOptions.All);
        }

        public void OnClick(View v)
        {
            // Every click ends by popping the fragment. It uses the KioskActivity from the
            // constructor, or else the host Activity cast to KioskActivity.
            if (v.Id == Droid.Resource.Id.saveButton)
            {
                notesText.DismissKeyboard(Activity);

                if (_listener != null)
                {
                    // The returned Task is not awaited, so the fragment pops while the listener
                    // may still be saving.
                    _listener.OnNotesSaved(notesText.Text);
                }
            }
            else if (v.Id == Droid.Resource.Id.cancelButton)
            {
                notesText.DismissKeyboard(Activity);
                // Restores the starting text before the fragment is popped.
                notesText.Text = Notes;
            }
            (_kioskActivity ?? (KioskActivity)Activity).Pop();
        }

        public override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled.
            return true;
        }

        public override void OnSetUIOptions(KioskActivity.UIOptions options)
        {
            base.OnSetUIOptions(options);

            options.ShowMainLogoPanel = false;
            options.ShowBackButton = false;
            options.ShowCurrentUser = true;
            options.ShowInfoPanel = false;
            options.ShowLogoExitButton = false;
            options.ShowNavigation = false;
        }

        public interface IOnNotesSavedListener
        {
            Task OnNotesSaved(string fullNotes);
        }
    }
}
