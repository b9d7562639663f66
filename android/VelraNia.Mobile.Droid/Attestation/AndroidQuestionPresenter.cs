/*
 * Bridges the shared attestation presenter to Android screens: the survey runs in a separate
 * AttestationActivity, and the intro step is a dialog fragment shown over the current activity. A
 * dataflow target cannot travel in an Intent, so it goes through the activity's static Target
 * property, while the questions travel as JSON in the intent extras. The current activity is
 * fetched through the injected delegate at each call rather than being held.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks.Dataflow;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Services.Attestation;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Attestation;
using VelraNia.Mobile.UI.Attestation.Models;
using VelraNia.Mobile.UI.Attestation.Views;
using Android.App;

namespace VelraNia.Mobile.Droid.Attestation
{
    public class AndroidQuestionPresenter : QuestionPresenter
    {
        private AndroidX.Fragment.App.DialogFragment _ftvDialog;
        /// <summary>
        /// Invoked at each presentation, so each call works against whatever activity is current at
        /// that moment.
        /// </summary>
        private readonly Func<Activity> _getActivity;

        public AndroidQuestionPresenter(
            IAttestationService attService,
            IDomainMapper<SurveyQuestion, UIQuestion> questionMapper,
            IDomainMapper<Response, UserResponse> responseMapper,
            IViewFactory viewFactory,
            IKeyValueStore kvs,
            Func<Activity> getActivity
        ) : base(
            attService,
            questionMapper,
            responseMapper,
            viewFactory,
            kvs)
        {
            _getActivity = getActivity;
        }

        protected override void PresentAttestationView(
            ITargetBlock<IEnumerable<UserResponse>> target,
            IEnumerable<UIQuestion> questions,
            bool switching)
        {
            var activity = _getActivity();
            var attestationIntent = AttestationActivity.CreateIntent(activity.ApplicationContext);
            // Must be set before StartActivityForResult, because AttestationActivity.OnCreate
            // reads this static to build its container; a later presentation overwrites it.
            AttestationActivity.Target = target;
            // Questions are serialized to a JSON string because intent extras carry strings, not
            // object graphs; the activity deserializes them with the same library.
            var questionsJson = Newtonsoft.Json.JsonConvert.SerializeObject(questions);
            attestationIntent.PutExtra(AttestationActivity.QuestionsKey, questionsJson);
            attestationIntent.PutExtra(AttestationActivity.SwitchingKey, switching);
            activity.StartActivityForResult(attestationIntent, 0);
        }

        protected override void DismissAttestationView()
        {
            (AttestationActivity.Instance as Activity)?.Finish();
        }

        protected override void PresentFirstTimeView(IFirstTimeView view, ITargetBlock<IEnumerable<UserResponse>> target)
        {
            // Dismisses any first-time dialog shown earlier, so at most one is tracked in
            // _ftvDialog.
            _ftvDialog?.Dismiss();
            _ftvDialog = view as AndroidX.Fragment.App.DialogFragment;
            if (_ftvDialog == null)
            {
                target.Fault(new InvalidOperationException("IFirstTimeView is expected to be a DialogFragment"));
            }

            var activity = _getActivity() as AndroidX.AppCompat.App.AppCompatActivity;
            if (activity == null)
            {
                target.Fault(new InvalidOperationException("Must start presenter from an active AppCompatActivity"));
            }

            // Each failed check above faults the target on its own; the dialog is shown only when
            // both the DialogFragment cast and the AppCompatActivity cast succeed.
            if (_ftvDialog != null && activity != null)
            {
                _ftvDialog.Show(activity.SupportFragmentManager, "attestation:first_time_view");
            }
        }

        protected override void DismissFirstTimeView()
        {
            // Clearing the field makes repeated dismiss calls no-ops.
            _ftvDialog?.Dismiss();
            _ftvDialog = null;
        }
    }
}
