/*
 * Collects a free-text answer. Every edit of the input field emits the whole current text through
 * ResponseText, and the keyboard's Done action emits on KeyboardDoneTap. The fragment registers
 * itself as both text watcher and editor-action listener in OnViewReady, and it hides the keyboard
 * when paused.
 */
using System;
using System.Diagnostics;
using System.Reactive.Subjects;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.UI.Attestation.Views;
using VelraNia.Mobile.UI.Views;
using Google.Android.Material.TextField;

namespace VelraNia.Mobile.Droid.Attestation
{
    public class TextResponseFragment : DrivenFragment, ITextAnswerView, Android.Text.ITextWatcher, EditText.IOnEditorActionListener
    {
        private readonly Subject<string> _responseText = new Subject<string>();
        private readonly Subject<object> _keyboardDoneTap = new Subject<object>();

        string ITaggedView.Tag => base.Tag;
        IObservable<object> ITextAnswerView.KeyboardDoneTap => _keyboardDoneTap;
        IObservable<string> ITextAnswerView.ResponseText => _responseText;

        EditText _inputText;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_attestation_response_text, container, false);

            return view;
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);
            
            _inputText = view.FindViewById<EditText>(Resource.Id.answerText);
            _inputText.AddTextChangedListener(this);

            // Wraps long text onto new lines instead of scrolling sideways, showing up to 10
            // lines.
            _inputText.SetHorizontallyScrolling(false);
            _inputText.SetMaxLines(10);

            _inputText.SetOnEditorActionListener(this);

            var textInputLayout = view.FindViewById<TextInputLayout>(Resource.Id.answerTextInputLayout);
            textInputLayout.Hint = VelraNia.Mobile.UI.LocalizedStrings.YourResponse;
        }

        public override void OnPause()
        {
            // Keeps the keyboard from staying open once this fragment is paused.
            _inputText.DismissKeyboard(Activity);
            
            base.OnPause();
        }
        
        void ITextAnswerView.SetText(string text)
        {
            // Calls made before OnViewReady are dropped, not stored. Setting the text fires the
            // text watcher, so the new value is also emitted on ResponseText.
            if (_inputText != null)
            {
                _inputText.Text = text;
            }
        }

        public override void OnError(string message)
        {
            Toast.MakeText(Context, message, ToastLength.Short).Show();
        }

        void Android.Text.ITextWatcher.BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {

        }

        void Android.Text.ITextWatcher.OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {

        }

        void Android.Text.ITextWatcher.AfterTextChanged(IEditable s)
        {
            if (_inputText != null)
            {
                // Sends the full text, not just the change. Typing "ab" one key at a time gives
                // subscribers "a" and then "ab".
                _responseText.OnNext(_inputText.Text);
            }
        }

        bool EditText.IOnEditorActionListener.OnEditorAction(TextView v, ImeAction actionId, KeyEvent e)
        {
            if (actionId == ImeAction.Done)
            {
                _keyboardDoneTap.OnNext(v);
            }

            // Returning false leaves the action unconsumed, so the platform's default Done
            // handling still runs after the tap is emitted.
            return false;
        }
    }
}
