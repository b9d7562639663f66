/*
 * Runs a paged questionnaire, one question view per page, and hands the finished set of responses
 * to a dataflow target block. Each page's driver reports back through this class's
 * IObserver<UserResponse> implementation: OnNext records a response, and OnCompleted is the signal
 * to move to the next question. The current position, each question's HasBeenViewed flag and the
 * response dictionary together decide the position label, the back and advance controls and
 * whether Complete shows. Completing posts all responses and then completes the block. Cancelling
 * completes it with nothing posted, and a user who is not authenticated faults it during
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks.Dataflow;
using VelraNia.Locale;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.UI.Attestation.Models;
using VelraNia.Mobile.UI.Attestation.Views;

namespace VelraNia.Mobile.UI.Attestation.Drivers {
	public class QuestionContainerViewDriver : ViewDriver<IQuestionContainerView>, IObserver<UserResponse> {
		readonly ITargetBlock<IEnumerable<UserResponse>> _targetBlockUserReponse;
		readonly IViewFactory _viewFactory;
		readonly IReportingService _reportingService;

		IDisposable _backTapSub;
		IDisposable _completeTapSub;
		IDisposable _cancelTapSub;
		IDisposable _disclaimerTapSub;

		readonly AuthenticatedUser _authUser;
		readonly UIQuestion[] _questions;
		int _currentQuestionPosition;
		/// <summary>
		/// Seeded with a response for every question at construction and never shrunk, so a lookup
		/// by any question's Id finds a value.
		/// </summary>
		readonly IDictionary<int, UserResponse> _responsesByQuestionId;

		readonly bool _switching;
		/// <summary>
		/// Captured when the driver is built; SendAttestationEvent reports it together with the
		/// time elapsed since.
		/// </summary>
		readonly DateTime _localStartTime = DateTime.Now;

		public QuestionContainerViewDriver(IQuestionContainerView view, ITargetBlock<IEnumerable<UserResponse>> target, IViewFactory viewFactory, IReportingService reporting, VelraNia.Mobile.Domain.Authentication.User currentUser, IEnumerable<UIQuestion> questions, bool switching) {
			_currentQuestionPosition = 0;
			_targetBlockUserReponse = target;
			_viewFactory = viewFactory;
			_reportingService = reporting;
			_questions = questions.ToArray();
			// ToDictionary throws if two questions share an Id.
			_responsesByQuestionId = questions.ToDictionary(k => k.Id, v => UserResponse.GetEmptyResponse(v));
			_switching = switching;

			_authUser = (currentUser as AuthenticatedUser);

			// Without an authenticated user the target block is faulted, and SetView is never
			// called for this driver.
			if (_authUser == null) {
				_targetBlockUserReponse.Fault(new InvalidOperationException(LocalizedStrings.UserMustBeAuthenticated));
				return;
			}

			SetView(view);
		}

		/// <summary>
		/// The position starts at 0 and this indexes the first question, so the question list must
		/// not be empty. Passing first: true pushes that question without moving the position.
		/// </summary>
		protected override void OnViewReady(IQuestionContainerView view) {
			SetCurrentQuestionPosition(view, _currentQuestionPosition, _questions.Length);
			SetBackButtonVisibility(view, _currentQuestionPosition);

			var nextQuestion = _questions[_currentQuestionPosition];
			PushNextQuestionView(view, nextQuestion, first: true);
		}

		/// <summary>
		/// Each tap stream is subscribed on every appearance and released on disappearance;
		/// disposing any earlier subscription first keeps one handler per stream.
		/// </summary>
		protected override void OnViewAppeared(IQuestionContainerView view) {
			_backTapSub?.Dispose();
			_backTapSub = view.BackTap.Subscribe(OnBackPressed);

			_completeTapSub?.Dispose();
			_completeTapSub = view.CompleteTap.Subscribe(OnCompleteTapped);

			_cancelTapSub?.Dispose();
			_cancelTapSub = view.CancelTap.Subscribe(OnCancelTapped);

			_disclaimerTapSub?.Dispose();
			_disclaimerTapSub = view.DisclaimerTap.Subscribe(OnDisclaimerTapped);
		}

		protected override void OnViewDisappeared(IQuestionContainerView view) {
			_backTapSub?.Dispose();
			_backTapSub = null;

			_completeTapSub?.Dispose();
			_completeTapSub = null;

			_cancelTapSub?.Dispose();
			_cancelTapSub = null;

			_disclaimerTapSub?.Dispose();
			_disclaimerTapSub = null;
		}

		void OnBackPressed(object sender) {
			try {
				// The question being left is marked viewed, so returning to it will not
				// auto-advance, and it now counts toward the Complete check.
				var prevQuestion = _questions[_currentQuestionPosition];
				prevQuestion.HasBeenViewed = true;

				MoveCurrentPosition(View, -1);
				// The position moves before the pop, so the advance control of the restored view
				// is computed for the question it shows.
				View.PopQuestionView();

				var currentQuestion = _questions[_currentQuestionPosition];
				UserResponse currentResponse;
				_responsesByQuestionId.TryGetValue(currentQuestion.Id, out currentResponse);
				ToggleAdvanceControl(View.GetCurrentQuestionView(), currentQuestion, currentResponse);
			} catch (Exception ex) {
				ShowAndReportError(ex);
			}
		}

		void OnCompleteTapped(object sender) {
			try {
				CompleteFlow();
			} catch (Exception ex) {
				ShowAndReportError(ex);
			}
		}

		void OnCancelTapped(object sender) {
			try {
				// The view asks the user to confirm. The callback either reports an error or, on a
				// Discard choice, ends the flow without posting responses.
				View?.OnCancelConfirmation(
					title: LocalizedStrings.DiscardResponses,
					message: LocalizedStrings.YouWillStayClockedInAndYourResponsesWillNotBeSaved,
					confirm: LocalizedStrings.Discard,
					cancel: LocalizedStrings.KeepResponding,
					onSelection: (shouldDiscard, error) => {
						if (error != null) {
							ShowAndReportError(error);
							return;
						}
						if (shouldDiscard) {
							CancelFlow();
						}
					});
			} catch (Exception ex) {
				ShowAndReportError(ex);
			}
		}

		void OnDisclaimerTapped(object sender) {
			View?.ShowDisclaimer(
				title: LocalizedStrings.WhyAmISeeingThisQuestion,
				description: LocalizedStrings.YourCompanyCanSpecifyIfTheyWantToAskQuestionsBeforeClockingOutForEmployeesBasedOnTheirDepartmentLocationOrJob,
				instructions: LocalizedStrings.YouMustProvideAnAnswerBeforeYouCanClockOutYouCanStopTheClockOutProcessBySelectingCancel
				);
		}

		void PushNextQuestionView(IQuestionContainerView containerView, UIQuestion nextQuestion, bool first = false) {
			if (containerView == null) throw new ArgumentNullException(nameof(containerView));
			if (nextQuestion == null) throw new ArgumentNullException(nameof(nextQuestion));

			UserResponse newResponse;
			_responsesByQuestionId.TryGetValue(nextQuestion.Id, out newResponse);

			var questionViewParams = new QuestionViewParams(nextQuestion, newResponse, observer: this);
			var nextQuestionView = _viewFactory.GetView<IQuestionView>(questionViewParams);
			containerView.PushQuestionView(nextQuestionView);

			// The position moves after the view is pushed. Example: with three questions,
			// advancing from 1 to 2 reaches the last one, so Complete shows if every response is
			// Satisfied and questions 0 and 1 have been viewed.
			MoveCurrentPosition(containerView, first ? 0 : 1);
			if (_currentQuestionPosition.Equals(_questions.Length - 1)) {
				SetCompleteButtonVisible(ValidateUserResponses(_questions, _responsesByQuestionId.Values));
			}

			ToggleAdvanceControl(nextQuestionView, nextQuestion, newResponse);
		}

		void AddResponseForQuestion(UserResponse response) {
			if (response == null) throw new ArgumentNullException(nameof(response));

			// A later response for the same question replaces the earlier one. Complete is then
			// re-evaluated on every change, whatever the current position.
			_responsesByQuestionId[response.QuestionId] = response;

			var complete = ValidateUserResponses(_questions, _responsesByQuestionId.Values);
			SetCompleteButtonVisible(complete);

			var currentQuestion = _questions[_currentQuestionPosition];
			ToggleAdvanceControl(View.GetCurrentQuestionView(), currentQuestion, response);
		}

		void ToggleAdvanceControl(IQuestionView view, UIQuestion question, UserResponse newResponse) {
			if (view == null) {
				return;
			}

			// last item
			if (_currentQuestionPosition >= _questions.Count() - 1) {
				// The last question has nothing to advance to, so the control is disabled there
				// and the flow is finished through Complete.
				view.SetAdvanceEnabled(false);
				return;
			}

			// An Answered response labels the control Next; anything else, including no response,
			// labels it Skip. Every non-last question keeps it enabled, so a required question can
			// be passed unanswered and is held back only by the Complete check.
			if (newResponse != null &&
				newResponse.Status == UserResponse.ResponseStatus.Answered) {
				view.SetAdvanceButtonText(LocalizedStrings.Next);
				view.SetAdvanceEnabled(true);
			} else if (newResponse != null &&
				newResponse.State == UserResponse.ResponseState.Satisfied) {
				view.SetAdvanceButtonText(LocalizedStrings.Skip);
				view.SetAdvanceEnabled(true);
			} else {
				view.SetAdvanceButtonText(LocalizedStrings.Skip);
				view.SetAdvanceEnabled(true);
			}
		}

		bool ValidateUserResponses(IEnumerable<UIQuestion> questions, IEnumerable<UserResponse> responses) {
			if (responses.IsNullOrEmpty()) {
				return false;
			}

			// Every response must be Satisfied. QuestionViewDriver marks an optional question
			// Satisfied even when it is left blank, while a required question needs an answer.
			var responsesComplete = responses
				.All(r => r != null && r.State == UserResponse.ResponseState.Satisfied);

			// every question other than the current one must already have been
			// viewed by the user
			var questionsViewed = questions
				.Where(q => q.Id != questions.ElementAt(_currentQuestionPosition).Id)
				.All(q => q.HasBeenViewed);

			return responsesComplete && questionsViewed;
		}

		void SetCompleteButtonVisible(bool isVisible) {
			// The Continue text is used when switching; otherwise the CompleteClockOut text is
			// used.
			var completeText = (_switching) ? LocalizedStrings.Continue : LocalizedStrings.CompleteClockOut;
			View.SetCompleteVisible(isVisible, completeText);
		}

		void MoveCurrentPosition(IQuestionContainerView view, int change) {
			if (view == null) throw new ArgumentNullException(nameof(view));

			// The += writes the field before clamping, and the clamped value is written back
			// below. Example: with five questions, position 4 plus 1 gives 5, which is clamped to
			// 4.
			var newPosition = _currentQuestionPosition += change;
			if (newPosition < 0) {
				newPosition = 0;
			} else if (newPosition >= _questions.Length) {
				newPosition = _questions.Length - 1;
			}

			_currentQuestionPosition = newPosition;
			SetBackButtonVisibility(view, _currentQuestionPosition);
			SetCurrentQuestionPosition(view, _currentQuestionPosition, _questions.Length);
		}

		void CompleteFlow() {
			SendAttestationEvent(LocalizedStrings.Completed);

			// Values includes the untouched questions' seeded responses. Complete after Post tells
			// the consumer that no further sets follow.
			_targetBlockUserReponse.Post(_responsesByQuestionId.Values);
			_targetBlockUserReponse.Complete();
		}

		void CancelFlow() {
			SendAttestationEvent(LocalizedStrings.Canceled);

			// Completes without posting, so the consumer receives no response set.
			_targetBlockUserReponse.Complete();
		}

		void ShowAndReportError(Exception ex) {
			// Each caught failure is reported and also shown to the user as one generic localized
			// message.
			_reportingService.HandledException(ex);
			View.OnError(LocalizedStrings.SorryButAnErrorHasOccurred);
		}

		void SendAttestationEvent(string result) {
			// The duration uses TimeSpan's constant format, e.g. 00:01:30.5000000 for ninety and a
			// half seconds. The start time uses the invariant culture, so its format does not vary
			// by locale.
			var totalDuration = (DateTime.Now - _localStartTime).ToString();

			_reportingService.Event(
				"Attestation Questions",
				new Dictionary<string, string>
				{
					{"Result", result},
					{"Start Time", _localStartTime.ToString("h:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture)},
					{"Total Duration", totalDuration},
					{"Question Count", _questions.Length.ToString()}
				});
		}

		void SetCurrentQuestionPosition(IQuestionContainerView view, int currentPosition, int totalQuestionCount) {
			// The position is zero-based, so the first of four questions is shown as 1 of 4.
			var questionText = string.Format(LocalizedStrings.IntOfInt, currentPosition + 1, totalQuestionCount);
			view.SetQuestionViewPositionText(questionText);
		}

		void SetBackButtonVisibility(IQuestionContainerView view, int currentPosition) {
			view.SetBackButtonVisible(currentPosition > 0);
		}

		UIQuestion GetNextQuestion() {
			// Returns null at the last question, so OnCompleted pushes nothing there.
			if (_currentQuestionPosition >= (_questions.Length - 1)) {
				return null;
			}

			return _questions[_currentQuestionPosition + 1];
		}

		#region UserResponse observer implementation

		void IObserver<UserResponse>.OnCompleted() {
			try {
				// Advancing marks the question being left as viewed before the next one is pushed,
				// which turns off auto-advance for it on return.
				_questions[_currentQuestionPosition].HasBeenViewed = true;

				var nextQuestion = GetNextQuestion();
				if (nextQuestion != null) {
					PushNextQuestionView(View, nextQuestion);
				}
			} catch (Exception ex) {
				ShowAndReportError(ex);
			}
		}

		void IObserver<UserResponse>.OnError(Exception error) {
			ShowAndReportError(error);
		}

		void IObserver<UserResponse>.OnNext(UserResponse value) {
			try {
				// Failures while recording a response are reported here instead of propagating
				// back into the answer view's stream.
				AddResponseForQuestion(value);
			} catch (Exception ex) {
				ShowAndReportError(ex);
			}
		}
		#endregion
	}
}
