/*
 * Shows attestation questions and a first-time dialog on Android for the shared question
 * presenter. For the attestation screen, the questions go to AttestationActivity as a JSON string
 * in the intent, and the response target is handed over through a static property instead of the
 * intent. The first-time view must be a DialogFragment. It is shown on the activity that the
 * getter returns, and it is kept in a field so it can be replaced or dismissed later. When
 * presenting fails, the target block is faulted instead of an exception being thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks.Dataflow;
using Android.App;
using Android.Content;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using VelraNia.Mobile;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Services.Attestation;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.UI;
using VelraNia.Mobile.UI.Attestation;
using VelraNia.Mobile.UI.Attestation.Models;
using VelraNia.Mobile.UI.Attestation.Views;
using Newtonsoft.Json;

namespace VelraNia.Support.Droid.Attestation
{
	public class AndroidQuestionPresenter : QuestionPresenter
	{
		DialogFragment _ftvDialog;
		readonly Func<Activity> _getActivity;

		public AndroidQuestionPresenter(
			IAttestationService attService,
			IDomainMapper<SurveyQuestion, UIQuestion> questionMapper,
			IDomainMapper<Response, UserResponse> responseMapper,
			IViewFactory viewFactory,
			ReportingService reporting,
			IKeyValueStore kvs,
			Func<Activity> getActivity) : base(attService, questionMapper, responseMapper, viewFactory, reporting, kvs)
		{
			_getActivity = getActivity;
		}

		protected override void PresentAttestationView(
			ITargetBlock<IEnumerable<UserResponse>> target,
			IEnumerable<UIQuestion> questions,
			bool switching)
		{
			var ctx = _getActivity();

			var intent = AttestationActivity.CreateIntent(ctx.ApplicationContext);
			// Target is static, so presenting again replaces the block that any running
			// AttestationActivity reports to.
			AttestationActivity.Target = target;

			// The activity has to read and deserialize the "questions" extra under this same key.
			var serialized = JsonConvert.SerializeObject(questions);
			intent.PutExtra("questions", serialized);
			intent.PutExtra("switching", switching);

			ctx.StartActivityForResult(intent, 0);
		}

		protected override void DismissAttestationView()
		{
			((Activity)AttestationActivity.Instance)?.Finish();
		}

		protected override void PresentFirstTimeView(
			IFirstTimeView view,
			ITargetBlock<IEnumerable<UserResponse>> target)
		{
			// Dismissing the previous dialog keeps at most one first-time dialog on screen.
			if (_ftvDialog != null)
			{
				_ftvDialog.Dismiss();
			}

			// The as-cast gives null for any other view type, which leaves the field null after
			// the old dialog has been dismissed.
			_ftvDialog = view as DialogFragment;
			if (_ftvDialog == null)
			{
				target.Fault(new InvalidOperationException("IFirstTimeView is expected to be a DialogFragment"));
				return;
			}

			// This check also fails when the getter returns null, and that case faults the target
			// too.
			if (!(_getActivity() is AppCompatActivity ctx))
			{
				target.Fault(new InvalidOperationException("Must start presenter from an active AppCompatActivity"));
				return;
			}

			_ftvDialog.Show(ctx.SupportFragmentManager, "attestation:first_time_view");
		}

		protected override void DismissFirstTimeView()
		{
			_ftvDialog?.Dismiss();
			// Clearing the field means a later present call does not dismiss an already closed
			// dialog.
			_ftvDialog = null;
		}
	}
}
