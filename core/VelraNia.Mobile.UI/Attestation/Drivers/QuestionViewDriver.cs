/*
 * Drives one question page: it shows the question text, builds the answer child view for the
 * question's response type, and turns the child's events into UserResponse values sent to the
 * owning container. Each answer gets a Status, which says whether something was entered, and a
 * State, which says whether the question's requirement is met. Calling OnCompleted on the
 * container means advance. It is sent on the advance tap, and, while the question has not yet been
 * left, also on keyboard Done or a choice tap.
 */
using System;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.UI.Attestation.Models;
using VelraNia.Mobile.UI.Attestation.Views;
using VelraNia.Mobile.UI.Drivers;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.UI.Views;

namespace VelraNia.Mobile.UI.Attestation.Drivers {
	public class QuestionViewDriver : ContainingViewDriver<IQuestionView> {
		IDisposable _advTapSub;
		IDisposable _doneButtonSub;
		IDisposable _answerViewSub;

		UserResponse _currentResponse;
		readonly UIQuestion _question;
		readonly IObserver<UserResponse> _container;
		readonly IViewFactory _viewFactory;

		public QuestionViewDriver(IQuestionView view, UIQuestion question, UserResponse currentResponse, IObserver<UserResponse> container, IViewFactory viewFactory) {
			_question = question;
			_currentResponse = currentResponse;
			_container = container;
			_viewFactory = viewFactory;

			SetView(view);
		}

		protected override void OnViewReady(IQuestionView view) {
			view.SetQuestionText(_question.QuestionText);

			ITaggedView answerView = GetViewForAnswers(_question, _currentResponse);

			SetChildView(answerView, "answer");
		}

		protected override void OnViewAppeared(IQuestionView view) {
			_advTapSub?.Dispose();
			_advTapSub = view.AdvanceTap.Subscribe(OnAdvanceTapped);
		}

		protected override void OnViewDisappeared(IQuestionView view) {
			_advTapSub?.Dispose();
			_advTapSub = null;
		}

		/// <summary>
		/// The answer-view subscriptions are made once, in OnViewReady, so they live until the
		/// driver completes instead of following appear and disappear.
		/// </summary>
		protected override void OnViewCompleted() {
			_doneButtonSub?.Dispose();
			_doneButtonSub = null;

			_answerViewSub?.Dispose();
			_answerViewSub = null;
		}

		void OnAdvanceTapped(object sender) {
			_container.OnCompleted();
		}

		UserResponse.ResponseStatus GetTextResponseStatus(string textResponse) {
			return !string.IsNullOrWhiteSpace(textResponse) ?
				UserResponse.ResponseStatus.Answered : UserResponse.ResponseStatus.Unanswered;
		}

		UserResponse.ResponseStatus GetSingleSelectResponseStatus(SingleSelectItem item) {
			return (item != null) ?
				UserResponse.ResponseStatus.Answered : UserResponse.ResponseStatus.Unanswered;
		}

		UserResponse.ResponseState GetTextResponseState(UIQuestion question, string textResponse) {
			// Optional questions are always Satisfied; required ones need non-blank text. Example:
			// an optional question left blank is Unanswered but Satisfied, so it does not block
			// Complete.
			return question.IsResponseRequired ?
				(!string.IsNullOrWhiteSpace(textResponse) ? UserResponse.ResponseState.Satisfied : UserResponse.ResponseState.Unsatisfied) :
				UserResponse.ResponseState.Satisfied;
		}

		UserResponse.ResponseState GetSingleSelectResponseState(UIQuestion question, SingleSelectItem item) {
			return question.IsResponseRequired ?
				((item != null) ? UserResponse.ResponseState.Satisfied : UserResponse.ResponseState.Unsatisfied) :
				UserResponse.ResponseState.Satisfied;
		}

		ITaggedView GetViewForAnswers(UIQuestion question, UserResponse currentResponse) {
			switch (question.ResponseType) {
				case ResponseType.Text:
					// Any existing text pre-fills the answer view when the user revisits the
					// question.
					var texParams = new TextAnswerViewParams(currentResponse?.Text);
					var textAnswerView = _viewFactory.GetView<ITextAnswerView>(texParams);

					_answerViewSub?.Dispose();
					_answerViewSub = textAnswerView.ResponseText.Subscribe(OnTextAnswerUpdated);

					_doneButtonSub?.Dispose();
					_doneButtonSub = textAnswerView.KeyboardDoneTap.Subscribe(OnKeyboardDoneTapped);

					return textAnswerView;
				case ResponseType.SingleSelect:
					var selectParams = new SingleSelectAnswerViewParams(SingleSelectItem.MapSelectedItems(question.Items, currentResponse?.ChoiceId));
					var singleSelectAnswerView = _viewFactory.GetView<ISingleSelectAnswerView>(selectParams);

					_answerViewSub?.Dispose();
					_answerViewSub = singleSelectAnswerView.ChosenItem.Subscribe(OnSingleSelectItemTapped);

					return singleSelectAnswerView;
				default:
					// Any other response type fails here while the page is being built.
					throw new NotSupportedException($"Question type {question.ResponseType} not supported");
			}
		}

		void OnKeyboardDoneTapped(object obj) {
			if (ShouldAutoAdvance())
				_container.OnCompleted();
		}

		void OnTextAnswerUpdated(string answer) {
			var status = GetTextResponseStatus(answer);
			var state = GetTextResponseState(_question, answer);
			// Each text update builds a fresh response with no choice Id.
			var response = new UserResponse(_question.Id, null, answer, status, state);

			PushResponse(response);
		}

		void OnSingleSelectItemTapped(SingleSelectItem item) {
			var status = GetSingleSelectResponseStatus(item);
			var state = GetSingleSelectResponseState(_question, item);
			var response = new UserResponse(_question.Id, item?.Id, null, status, state);

			PushResponse(response);

			// A tap sends its response first and then advances, but only while the question has
			// not yet been left.
			if (ShouldAutoAdvance())
				_container.OnCompleted();
		}

		void PushResponse(UserResponse newResponse) {
			// The container is told first, and then the local copy is replaced.
			_container.OnNext(newResponse);
			_currentResponse = newResponse;
		}

		bool ShouldAutoAdvance() {
			// The container sets HasBeenViewed when leaving a question, so auto-advance applies
			// only before the question is left for the first time.
			return !_question.HasBeenViewed;
		}
	}
}
