/*
 * Free-text answer view: a multi-line input that publishes its full text on every edit and sends a
 * separate signal when the keyboard's Done action is pressed. The presenter can push text in with
 * SetText, and the keyboard is hidden whenever the fragment pauses.
 */
using System;
using System.Reactive.Subjects;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using VelraNia.Support.Droid.Common;
using VelraNia.Support.Droid.Fragments;
using Google.Android.Material.TextField;
using VelraNia.Mobile.UI.Attestation.Views;
using VelraNia.Mobile.UI.Views;
using VelraNia.Mobile.Views;

namespace VelraNia.Support.Droid.Attestation
{
    public class TextResponseFragment : DrivenFragment, ITextAnswerView, ITextWatcher,
        TextView.IOnEditorActionListener
    {
        private readonly Subject<string> _responseText = new Subject<string>();
        private readonly Subject<object> _keyboardDoneTap = new Subject<object>();
        private EditText _inputText;

        /// <summary>
        /// When text changes in the text box.
        /// </summary>
        IObservable<string> ITextAnswerView.ResponseText => _responseText;

        /// <summary>
        /// When the keyboard "Done" is tapped.
        /// </summary>
        IObservable<object> ITextAnswerView.KeyboardDoneTap => _keyboardDoneTap;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_attestation_response_text, container, false);
            return view;
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);
            _inputText = view.FindViewById<EditText>(Resource.Id.attestation_response_text_input);
            // The fragment is its own text watcher and editor action listener, so the handlers at
            // the end of the class receive these events.
            _inputText.AddTextChangedListener(this);
            // With horizontal scrolling off and a ten-line limit, the text wraps and the field
            // grows to at most ten lines.
            _inputText.SetHorizontallyScrolling(false);
            _inputText.SetMaxLines(10);
            _inputText.SetOnEditorActionListener(this);
            var textInput = view.FindViewById<TextInputLayout>(Resource.Id.attestation_response_text_layout);
            // The hint always uses the required-answer wording.
            var inputHint = Resources.GetString(Resource.String.attestation_response_text_hint_required);
            textInput.Hint = inputHint;
        }

        public override void OnPause()
        {
            // Hides the soft keyboard before pausing so it does not stay open after the screen is
            // left.
            var imm = (InputMethodManager) Activity.Application.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(_inputText.WindowToken, 0);
            base.OnPause();
        }
        
        void ITextAnswerView.SetText(string text)
        {
            if (_inputText != null)
            {
                // Setting the text fires the text watcher, so this also emits the new text on
                // ResponseText. Nothing happens if the view does not exist yet.
                _inputText.Text = text;
            }
        }

        public override void OnError(string message)
        {
            Toast.MakeText(Context, message, ToastLength.Short).Show();
        }
        
        string ITaggedView.Tag => Tag;

        /// <summary>
        /// Only AfterTextChanged is used, and it reads the whole field rather than the changed
        /// range.
        /// </summary>
        void ITextWatcher.BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {
            
        }

        void ITextWatcher.OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {
            
        }

        void ITextWatcher.AfterTextChanged(IEditable s)
        {
            if (_inputText != null)
            {
                // Sends the full current text each time; typing "ok" emits "o" and then "ok".
                _responseText.OnNext(_inputText.Text);
            }
        }

        bool TextView.IOnEditorActionListener.OnEditorAction(TextView v, ImeAction actionId, KeyEvent e)
        {
            if (actionId == ImeAction.Done)
            {
                // The TextView itself is the emitted value. Returning false leaves the action to
                // the default handling as well.
                _keyboardDoneTap.OnNext(v);
            }
            return false;
        }
    }
}
