/*
 * Shows one attestation question with an advance button and hosts the answer view in a nested
 * container. The presenter may set the advance text and enabled state before the view exists. Both
 * values are therefore cached in fields and applied in OnViewReady, and later calls update the
 * button directly.
 */
using System;
using System.Reactive.Subjects;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.UI.Attestation.Views;
using VelraNia.Mobile.UI.Views;
using VelraNia.Support.Droid.Fragments;

namespace VelraNia.Support.Droid.Attestation
{
    public class QuestionFragment : DrivenFragment, IQuestionView, IContainingView
    {
        private readonly Subject<object> _advanceTap = new Subject<object>();
        private TextView _questionText;
        private Button _advance;
        /// <summary>
        /// Cached so that values set before OnViewReady are not lost.
        /// </summary>
        private string _advanceText;
        private bool _advanceEnabled;

        IObservable<object> IQuestionView.AdvanceTap => _advanceTap;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_attestation_question, container, false);
            return view;
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);
            
            _advance = view.FindViewById<Button>(Resource.Id.attestation_advance);
            _questionText = view.FindViewById<TextView>(Resource.Id.attestation_question_text);
            
            _advance.SetOnClickObserver(_advanceTap);

            _advance.Text = _advanceText;
            // Uses Invisible rather than Gone, so the button keeps its space and the layout does
            // not shift when it appears.
            _advance.Visibility = _advanceEnabled ? ViewStates.Visible : ViewStates.Invisible;
            _advance.Enabled = _advanceEnabled;
        }

        void IQuestionView.SetQuestionText(string questionText)
        {
            // Requires OnViewReady to have run, because _questionText is assigned only there.
            _questionText.Text = questionText;
        }

        void IQuestionView.SetAdvanceEnabled(bool isEnabled)
        {
            _advanceEnabled = isEnabled;
            
            // The button is null until OnViewReady; the cached field covers that case.
            if (_advance != null)
            {
                _advance.Visibility = isEnabled
                    ? ViewStates.Visible
                    : ViewStates.Invisible;
                _advance.Enabled = isEnabled;
            }
        }

        void IQuestionView.SetAdvanceButtonText(string text)
        {
            _advanceText = text;

            if (_advance != null)
            {
                _advance.Text = _advanceText;
            }
        }

        void IContainingView.SetView(ITaggedView injectee, string containerTag)
        {
            // The injected view must be an AndroidX fragment. It replaces whatever answer view is
            // already in the response container and is added under the given tag.
            ChildFragmentManager.BeginTransaction()
                .Replace(Resource.Id.attestation_response_container, (AndroidX.Fragment.App.Fragment) injectee, containerTag)
                .Commit();
        }

        ITaggedView IContainingView.GetView(string containerTag)
        {
            return null;
        }

        public override void OnError(string message)
        {
            Toast.MakeText(Context, message, ToastLength.Short).Show();
        }
    }
}
