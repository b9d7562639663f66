/*
 * Hosts one question screen with the question text, an advance button whose clicks feed
 * AdvanceTap, and a child container that receives a response fragment through SetView. Setter
 * calls can arrive before the view exists. The button's text and enabled state are therefore
 * cached in fields and applied in OnViewReady, and calls made after that also update the live
 * button. Errors appear as short toasts.
 */
using System;
using System.Reactive.Subjects;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using VelraNia.Mobile.UI.Attestation.Views;
using VelraNia.Mobile.UI.Views;

namespace VelraNia.Mobile.Droid.Attestation
{
    public class QuestionFragment : DrivenFragment, IQuestionView, IContainingView
    {
        private readonly Subject<object> _advanceTap = new Subject<object>();
        
        IObservable<object> IQuestionView.AdvanceTap => _advanceTap;

        private TextView _questionText;
        private Button _advance;
        /// <summary>
        /// Cached so values set before OnViewReady are kept; a null text becomes the localized Next
        /// label when the view is built.
        /// </summary>
        private string _advanceText;
        private bool _advanceEnabled;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_attestation_question, container, false);

            return view;
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);

            _advance = view.FindViewById<Button>(Resource.Id.attestationQuestionAdvance);
            _questionText = view.FindViewById<TextView>(Resource.Id.attestationQuestionText);

            _advance.SetOnClickObserver(_advanceTap);

            _advance.Text = _advanceText;
            // Disabled also means hidden. Invisible keeps the button's layout space, so the screen
            // doesn't shift when the button toggles.
            _advance.Visibility = _advanceEnabled ? ViewStates.Visible : ViewStates.Invisible;
            _advance.Enabled = _advanceEnabled;
            _advance.Text = _advanceText ?? UI.LocalizedStrings.Next;
        }

        void IQuestionView.SetQuestionText(string questionText)
        {
            _questionText.Text = questionText;
        }

        void IQuestionView.SetAdvanceEnabled(bool isEnabled)
        {
            _advanceEnabled = isEnabled;

            // Before OnViewReady the button is null; the stored field is applied once the view is
            // ready.
            if (_advance == null)
                return;

            _advance.Visibility = isEnabled ? ViewStates.Visible : ViewStates.Invisible;
            _advance.Enabled = isEnabled;
        }

        void IQuestionView.SetAdvanceButtonText(string text)
        {
            _advanceText = text;

            if (_advance == null)
                return;

            _advance.Text = _advanceText;
        }

        void IContainingView.SetView(ITaggedView injectee, string containerTag)
        {
            // The injected view must be an AndroidX fragment, or the cast throws
            // InvalidCastException. Replace removes whatever was in the container and attaches
            // containerTag to the new fragment, which that fragment then reports as its Tag.
            ChildFragmentManager.BeginTransaction()
                .Replace(Resource.Id.attestationResponseContainer, (global::AndroidX.Fragment.App.Fragment)injectee, containerTag)
                .Commit();
        }

        ITaggedView IContainingView.GetView(string containerTag)
        {
            // Returns null for every tag; no lookup is made.
            return null;
        }

        public override void OnError(string message)
        {
            Toast.MakeText(Context, message, ToastLength.Short).Show();
        }
    }
}
