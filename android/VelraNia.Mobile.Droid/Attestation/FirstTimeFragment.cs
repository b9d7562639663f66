/*
 * Shows the intro step of the clock-out questions as a full-screen dialog that back presses and
 * outside taps do not close, so the user leaves it only through its continue or cancel button.
 * Button taps are pushed into Rx subjects that the presenter observes through IFirstTimeView, and
 * all texts are set from localized strings once the view exists.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Attestation.Views;
using System;
using System.Reactive.Subjects;
using System.Threading.Tasks.Dataflow;
using System.Timers;
using VelraNia.Mobile.Droid.Common;
using VelraNia.Mobile.Droid.Fragments;

namespace VelraNia.Mobile.Droid.Attestation
{
    /// <summary>
    /// An Android implementation of IFirstTimeView
    /// </summary>
    public class FirstTimeFragment : DrivenFullScreenDialogFragment, IFirstTimeView
    {
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var result = base.OnCreateDialog(savedInstanceState);
            // DialogFragment applies its own Cancelable value to the dialog during setup, so the
            // fragment flag is set as well as the dialog's.
            Cancelable = false;
            result.SetCancelable(false);
            result.SetCanceledOnTouchOutside(false);
            return result;
        }

        #region ITaggedView Implementation

        /// <summary>
        /// Explicit implementation keeps this tag separate from Fragment.Tag, which the fragment
        /// manager uses.
        /// </summary>
        string UI.Views.ITaggedView.Tag => "first time view";

        #endregion

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.frag_survey_first_time, container, false);
        }

        /// <summary>
        /// Subjects are exposed only as IObservable, so observers can subscribe but cannot push
        /// taps.
        /// </summary>
        private readonly Subject<object> _continueTap = new Subject<object>();
        IObservable<object> IFirstTimeView.ContinueTap => _continueTap;

        private readonly Subject<object> _cancelTap = new Subject<object>();
        IObservable<object> IFirstTimeView.CancelTap => _cancelTap;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            var continueBtn = view.FindViewById<Button>(Resource.Id.surveyFirstTimeContinueButton);
            var cancelBtn = view.FindViewById<Button>(Resource.Id.surveyFirstTimeCancelButton);
            // SetOnClickObserver forwards each click of these buttons into the matching subject.
            continueBtn.SetOnClickObserver(_continueTap);
            cancelBtn.SetOnClickObserver(_cancelTap);

            // Localize
            var header = view.FindViewById<TextView>(Resource.Id.attSurveyHeader);
            header.Text = LocalizedStrings.ClockOutQuestions;
            var desc = view.FindViewById<TextView>(Resource.Id.attSurveyDescription);
            desc.Text = LocalizedStrings.YourCompanyHasQuestionsForYouBasedOnYourDepartmentLocationOrJobSelection;
            var inst = view.FindViewById<TextView>(Resource.Id.attSurveyInstructions);
            inst.Text = LocalizedStrings.ProvideYourAnswersInOrderToClockOut;
            continueBtn.Text = LocalizedStrings.ContinueClockOut;
            cancelBtn.Text = LocalizedStrings.Cancel;
        }

        public override void OnError(string message)
        {
            // Errors appear as a short toast while the dialog stays open.
            Toast.MakeText(Context, message, ToastLength.Short).Show();
        }
    }
}
