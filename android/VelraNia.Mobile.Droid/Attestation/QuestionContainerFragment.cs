/*
 * Hosts the survey's question fragments in a child fragment stack and supplies the controls around
 * them: position text, back link, cancel button, a complete section and a disclaimer link. Taps on
 * these go into Rx subjects exposed through IQuestionContainerView, and the presenter drives the
 * view back through the interface's push, pop and visibility methods. Question views are child
 * fragments tagged questionView, so the current one is found by tag and the previous one is
 * restored by popping the back stack. The hardware back key is treated as cancel rather than as
 * navigation.
 */
using System;
using System.Reactive.Subjects;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Attestation;
using VelraNia.Mobile.UI.Attestation.Views;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.Core.View;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Content;
using Android.OS;

namespace VelraNia.Mobile.Droid.Attestation
{
    /// <summary>
    /// A 'container' for multiple "questions" (e.g. IQuestionView instances). This also doubles as a progress indicator
    /// and navigation aid.
    /// </summary>
    public class QuestionContainerFragment : DrivenFragment, IQuestionContainerView, AndroidX.Core.View.IOnApplyWindowInsetsListener
    {
        /// <summary>
        /// These views are looked up in OnViewReady; the interface methods below use them and
        /// assume it has already run.
        /// </summary>
        private TextView _positionText;
        private TextView _positionBackButton;
        private View _completeSection;
        private Button _completeBtn;

        private readonly Subject<object> _backTap = new Subject<object>();
        IObservable<object> IQuestionContainerView.BackTap => _backTap;

        private readonly Subject<object> _completeTap = new Subject<object>();
        IObservable<object> IQuestionContainerView.CompleteTap => _completeTap;

        private readonly Subject<object> _cancelTap = new Subject<object>();
        IObservable<object> IQuestionContainerView.CancelTap => _cancelTap;

        private readonly Subject<object> _disclaimerTap = new Subject<object>();
        IObservable<object> IQuestionContainerView.DisclaimerTap => _disclaimerTap;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var result = inflater.Inflate(Resource.Layout.frag_container_survey, container, false);
            // Routes window inset changes for the root view to OnApplyWindowInsets below.
            ViewCompat.SetOnApplyWindowInsetsListener(result, this);

            return result;
        }

        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);

            _positionText = view.FindViewById<TextView>(Resource.Id.surveyCurrentViewPositionTextView);
            _positionBackButton = view.FindViewById<TextView>(Resource.Id.surveyBackToPriorView);
            _completeSection = view.FindViewById<View>(Resource.Id.surveyCompleteSection);
            var surveyCancelButton = view.FindViewById<Button>(Resource.Id.surveyCancelButton);
            _completeBtn = view.FindViewById<Button>(Resource.Id.surveyCompleteButton);
            var disclaimerLink = view.FindViewById<TextView>(Resource.Id.suveyWhyIsAttestationView);

            // Wire-up our interactions
            _positionBackButton.SetOnClickObserver(_backTap);
            // The cancel button and hardware back (OnBackPressed) feed the same subject, so both
            // arrive in the cancel stream.
            surveyCancelButton.SetOnClickObserver(_cancelTap);
            _completeBtn.SetOnClickObserver(_completeTap);
            disclaimerLink.SetOnClickObserver(_disclaimerTap);

            // Localize
            surveyCancelButton.Text = LocalizedStrings.Cancel;
            disclaimerLink.Text = LocalizedStrings.WhyAmISeeingThisQuestion;
        }

        public void OnBackPressed()
        {
            // AttestationActivity.OnBackPressed calls this without calling base, so back never
            // pops the activity or the child stack directly; it becomes a cancel tap.
            _cancelTap.OnNext(this);
        }

        public override void OnError(string message)
        {
            Toast.MakeText(Context, message, ToastLength.Short).Show();
        }

        void IQuestionContainerView.OnCancelConfirmation(string title, string message, string confirm, string cancel, Action<bool, Exception> onSelection)
        {
            // The callback gets true with a null exception when confirmed and false with null when
            // declined; neither path reports an exception.
            var dialog = Dialogs.SimpleConfirm(
                Activity,
                title,
                message,
                () => onSelection(true, null),    // Yes
                () => onSelection(false, null), // No
                confirm, cancel, false
            );
            dialog.Show();
        }

        void IQuestionContainerView.SetCompleteVisible(bool isVisible, string btnText)
        {
            // Animates only on a change of state: showing while already visible, or hiding while
            // already gone, does nothing. The button text is written only when sliding in, so a
            // new btnText sent while the section is visible is not applied.
            if(isVisible && _completeSection.Visibility != ViewStates.Visible)
            {
                _completeSection.SlideInFromBottom();
                _completeBtn.Text = btnText;
            }
            else if(!isVisible && _completeSection.Visibility != ViewStates.Gone)
            {
                _completeSection.SlideOutToBottomGone();
            }
        }

        IQuestionView IQuestionContainerView.GetCurrentQuestionView()
        {
            // Finds the fragment that PushQuestionView added under the questionView tag. It
            // returns null before any push, and the cast throws if another fragment holds that
            // tag.
            return (IQuestionView)ChildFragmentManager.FindFragmentByTag("questionView");
        }

        void IQuestionContainerView.PopQuestionView()
        {
            // Reverses the last PushQuestionView transaction, restoring the prior question with
            // the pop animations set there.
            ChildFragmentManager.PopBackStack();
        }

        void IQuestionContainerView.PushQuestionView(IQuestionView questionView)
        {
            var trans = ChildFragmentManager.BeginTransaction();
            // The first question appears without animation. Later pushes fade in and out, and
            // popping back slides the earlier question in from the left.
            if(ChildFragmentManager.BackStackEntryCount > 0)
            {
                trans.SetCustomAnimations(Resource.Animation.fade_in, Resource.Animation.fade_out, Resource.Animation.slide_in_from_left, Resource.Animation.fade_out);
            }
            // Replace plus AddToBackStack keeps the earlier question on the stack for
            // PopQuestionView; the cast requires a QuestionFragment.
            trans.Replace(Resource.Id.surveyQuestionContainer, (QuestionFragment)questionView, "questionView").AddToBackStack(null).Commit();
        }

        void IQuestionContainerView.SetBackButtonVisible(bool isVisible)
        {
            _positionBackButton.Visibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        void IQuestionContainerView.SetQuestionViewPositionText(string currentViewPosition)
        {
            // An empty string hides the text instead of leaving a blank gap; null would throw on
            // Length.
            if(currentViewPosition.Length == 0)
            {
                _positionText.Text = string.Empty;
                _positionText.Visibility = ViewStates.Gone;
                return;
            }
            _positionText.Text = currentViewPosition;
            _positionText.Visibility = ViewStates.Visible;
        }

        void IQuestionContainerView.ShowDisclaimer(string title, string description, string instructions)
        {
            // Joins the two parts with a blank line between them: "A" and "B" give A, an empty
            // line, then B.
            var msg = description + "\r\n\r\n" + instructions;
            // The continuation is empty, so the dialog only informs the user and closes.
            var dialog = Dialogs.AlertWithContinuation(Context, title, msg, () => { }, UI.LocalizedStrings.GotIt);
            dialog.Show();
        }

        // Apply the padding
        WindowInsetsCompat IOnApplyWindowInsetsListener.OnApplyWindowInsets(View v, WindowInsetsCompat insets)
        {
            // Returns insets with left, top and right set to zero and the bottom value kept, so
            // only the bottom system inset, such as the keyboard or navigation bar, is applied to
            // this view.
            return insets.ReplaceSystemWindowInsets(0, 0, 0, insets.SystemWindowInsetBottom);
        }
    }
}
