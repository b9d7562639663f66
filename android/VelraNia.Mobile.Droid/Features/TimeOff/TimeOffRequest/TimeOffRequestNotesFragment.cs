/*
 * Collects optional free-text notes for a time-off request, shows a "count/2000" counter under the
 * text box, and passes each new text to a weakly held IOnNotesChanged listener. The fragment
 * watches its own EditText, so only the after-change callback does any work.
 */
using System;
using Android.OS;
using AndroidX.Fragment.App;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.UI;
using Java.Lang;
using Exception = System.Exception; 

namespace VelraNia.Mobile.Droid.Features.TimeOff.TimeOffRequest
{
    public class TimeOffRequestNotesFragment : Fragment, Android.Text.ITextWatcher
    {
        #region Private Variables

        /// <summary>
        /// Shown only in the counter text; the code here does not enforce the limit itself.
        /// </summary>
        private const int MAX_LENGTH = 2000;

        private TextView _counterView;
        private EditText _notesView;
        private WeakReference<IOnNotesChanged> _onNotesChangedListener;

        #endregion

        #region Android.Text.ITextWatcher

        public void AfterTextChanged(Android.Text.IEditable s)
        {
            // Counts characters of the current text, so typing "Doctor" shows "6/2000".
            _counterView.Text = _notesView.Text.Length.ToString() + "/" + MAX_LENGTH;

            // Silent when no listener is set or the listener has been collected.
            if (_onNotesChangedListener != null && _onNotesChangedListener.TryGetTarget(out var target))
                target.OnNotesChanged(_notesView.Text);
        }

        public void BeforeTextChanged(ICharSequence s, int start, int count, int after)
        {
            
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_timeoff_request_notes, container, false);   
        }
        
        public void OnTextChanged(ICharSequence s, int start, int before, int count)
        {
            
        }

        #endregion

        #region AndroidX.Fragment.App.Fragment

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            _notesView = view.FindViewById<EditText>(Resource.Id.noteEditText);
            // Registering this fragment as the watcher routes every edit through AfterTextChanged.
            _notesView.AddTextChangedListener(this);
            _notesView.Hint = LocalizedStrings.EnterNotes;

            _counterView = view.FindViewById<TextView>(Resource.Id.textViewCounter);
            // Initial counter for the empty box; AfterTextChanged takes over after the first edit.
            _counterView.Text = "0/" + MAX_LENGTH;

            var noteTitle = view.FindViewById<TextView>(Resource.Id.notesTitle);
            noteTitle.Text = LocalizedStrings.WouldYouLikeToProvideADescriptionForThisTimeOffOptional;
        }

        #endregion

        /// <summary>
        /// Null clears the listener; a later listener reuses the existing weak reference.
        /// </summary>
        public void SetOnNotesChangedListener(IOnNotesChanged listener)
        {
            if (listener == null)
            {
                _onNotesChangedListener = null;
                return;
            }

            if (_onNotesChangedListener == null)
                _onNotesChangedListener = new WeakReference<IOnNotesChanged>(listener);
            else
                _onNotesChangedListener.SetTarget(listener);
        }
    }
}
