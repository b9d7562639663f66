/*
 * Hosts the stack of attestation question screens and the controls around them: position text, a
 * back arrow, cancel, a "why" button and a complete section that slides in. Questions are child
 * fragments kept in ChildFragmentManager's back stack under the tag "questionView", so a push
 * replaces the visible question and a pop restores the previous one. User actions go out through
 * four subjects, and the presenter drives the UI through the IQuestionContainerView methods. Those
 * methods assume OnViewReady has already looked up the views. Window insets are trimmed so only
 * the bottom inset reaches the layout.
 */
using System;
using System.Reactive.Subjects;
using Android.App;
using Android.Views;
using Android.OS;
using Android.Widget;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.UI.Attestation.Views;
using VelraNia.Mobile.UI.Views;
using VelraNia.Support.Droid.Fragments;
using AndroidX.Core.View;
using VelraNia.Mobile.Droid.Common;

namespace VelraNia.Support.Droid.Attestation
{
    public class QuestionContainerFragment : DrivenFragment, IQuestionContainerView,
        IOnApplyWindowInsetsListener
    {
        /// <summary>
        /// One subject per user action; the hardware back path also feeds _cancelTap.
        /// </summary>
        private readonly Subject<object> _backTap = new Subject<object>();
        private readonly Subject<object> _completeTap = new Subject<object>();
        private readonly Subject<object> _cancelTap = new Subject<object>();
        private readonly Subject<object> _disclaimerTap = new Subject<object>();
        private TextView _positionText;
        private ImageButton _positionBackButton;
        private View _completeSection;
        private Button _completeBtn;

        //INTERFACE
        IObservable<object> IQuestionContainerView.BackTap => _backTap;

        IObservable<object> IQuestionContainerView.CompleteTap => _completeTap;

        IObservable<object> IQuestionContainerView.CancelTap => _cancelTap;

        IObservable<object> IQuestionContainerView.DisclaimerTap => _disclaimerTap;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_question_container, container, false);
            // Routes this view's window insets through OnApplyWindowInsets at the end of the
            // class.
            ViewCompat.SetOnApplyWindowInsetsListener(view, this);
            return view;
        }

        /// <summary>
        /// The lookups happen here because the fields stay null until the view exists, and the Set
        /// methods below use them without null checks.
        /// </summary>
        protected override void OnViewReady(View view, Bundle savedInstanceState)
        {
            base.OnViewReady(view, savedInstanceState);
            _positionText = view.FindViewById<TextView>(Resource.Id.attestation_position_text);
            _positionBackButton = view.FindViewById<ImageButton>(Resource.Id.attestation_position_back);
            _completeSection = view.FindViewById(Resource.Id.attestation_complete_section);
            var cancelBtn = view.FindViewById(Resource.Id.attestation_cancel);
            _completeBtn = view.FindViewById<Button>(Resource.Id.attestation_complete);
            var whyButton = view.FindViewById(Resource.Id.attestation_why);
            _positionBackButton.SetOnClickObserver(_backTap);
            cancelBtn.SetOnClickObserver(_cancelTap);
            _completeBtn.SetOnClickObserver(_completeTap);
            whyButton.SetOnClickObserver(_disclaimerTap);
        }

        /// <summary>
        /// Hardware back is treated as cancel rather than as a back-stack pop, so the presenter
        /// decides whether to confirm and leave.
        /// </summary>
        public void OnBackPressed()
        {
            _cancelTap.OnNext(this);
        }

        public override void OnError(string message)
        {
            Toast.MakeText(Context, message, ToastLength.Short).Show();
        }

        /// <summary>
        /// The dialog cannot be dismissed without a choice. Confirm reports true, the neutral
        /// button reports false, and the exception argument is null in both cases.
        /// </summary>
        void IQuestionContainerView.OnCancelConfirmation(string title, string message, string confirm,
            string cancel, Action<bool, Exception> onSelection)
        {
            new AlertDialog.Builder(Activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(confirm, (s, e) =>
                {
                    onSelection.Invoke(true, null);
                })
                .SetNeutralButton(cancel, (s, e) =>
                {
                    onSelection.Invoke(false, null);
                })
                .SetCancelable(false)
                .Show();
        }

        void IQuestionContainerView.SetCompleteVisible(bool isVisible, string btnText)
        {
            // Animates only when the visibility actually changes, so repeated calls with the same
            // flag do nothing. The button text is set only when sliding in, so a second call with
            // new text while the section is already visible keeps the old text.
            if (isVisible && _completeSection.Visibility != ViewStates.Visible)
            {
                _completeSection.SlideInFromBottom();
                _completeBtn.Text = btnText;
            }
            else if (!isVisible && _completeSection.Visibility != ViewStates.Gone)
            {
                _completeSection.SlideOutToBottomGone();
            }
        }

        IQuestionView IQuestionContainerView.GetCurrentQuestionView()
        {
            // Returns the question fragment currently added under the "questionView" tag, or null
            // before any push.
            return (IQuestionView) ChildFragmentManager.FindFragmentByTag("questionView");
        }

        void IQuestionContainerView.PopQuestionView()
        {
            // PopBackStack is asynchronous, so the previous question reappears once the fragment
            // manager processes the pop, not when this returns.
            ChildFragmentManager.PopBackStack();
        }

        void IQuestionContainerView.PushQuestionView(IQuestionView questionView)
        {
            var transaction = ChildFragmentManager.BeginTransaction();
            // The first question appears without animation. Later pushes slide in from the right,
            // and the last two resources animate pops in the opposite direction.
            if (ChildFragmentManager.BackStackEntryCount > 0)
            {
                transaction.SetCustomAnimations(Resource.Animation.enter_from_right,
                    Resource.Animation.exit_to_left,
                    Resource.Animation.enter_from_left,
                    Resource.Animation.exit_to_right);
            }

            // The cast requires the pushed view to be a QuestionFragment. Adding to the back stack
            // is what lets PopQuestionView bring back the replaced question.
            transaction.Replace(Resource.Id.attestation_container_content, (QuestionFragment) questionView,
                    "questionView")
                .AddToBackStack(null)
                .Commit();
        }

        void IQuestionContainerView.SetBackButtonVisible(bool isVisible)
        {
            // Uses Gone rather than Invisible, so the hidden back button frees its space.
            _positionBackButton.Visibility = isVisible ? ViewStates.Visible : ViewStates.Gone;
        }

        void IQuestionContainerView.SetQuestionViewPositionText(string currentViewPosition)
        {
            // An empty position string hides the text completely instead of showing a blank line.
            if (currentViewPosition.Length == 0) 
            {
                _positionText.Text = "";
                _positionText.Visibility = ViewStates.Gone;
                return;
            }
            
            _positionText.Text = currentViewPosition;
            _positionText.Visibility = ViewStates.Visible;
        }

        void IQuestionContainerView.ShowDisclaimer(string title, string description, string instructions)
        {
            // A blank line separates the two parts; "A" and "B" become "A", an empty line, then
            // "B".
            string message = description +
                             "\r\n\r\n" +
                             instructions;

            // The button handler is empty, so tapping it only closes the dialog.
            new AlertDialog.Builder(Context)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton("Got It!", (s, e) => { })
                .Show();
        }

        WindowInsetsCompat IOnApplyWindowInsetsListener.OnApplyWindowInsets(View v, WindowInsetsCompat insets)
        {
            // Keeps only the bottom system inset and zeroes the rest. Insets of left 0, top 63,
            // right 0, bottom 126 come back as 0, 0, 0, 126, so the returned insets describe only
            // the bottom edge.
            var navbarInset = insets.SystemWindowInsetBottom;
            return insets.ReplaceSystemWindowInsets(0, 0, 0, navbarInset);
        }
    }
}
