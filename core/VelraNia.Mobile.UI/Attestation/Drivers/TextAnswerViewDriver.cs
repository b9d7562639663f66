/*
 * Holds the existing answer text and sets it on the text view once the view is ready; later edits
 * are not tracked here.
 */
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.UI.Attestation.Views;

namespace VelraNia.Mobile.UI.Attestation.Drivers {
	public class TextAnswerViewDriver : ViewDriver<ITextAnswerView> {
		string _currentAnswer;

		public TextAnswerViewDriver(ITextAnswerView view, string existingAnswer) {
			_currentAnswer = existingAnswer;

			SetView(view);
		}

		protected override void OnViewReady(ITextAnswerView view) {
			view.SetText(_currentAnswer);
		}
	}
}
