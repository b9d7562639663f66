/*
 * Hosts a stack of question views: it pushes and pops them, returns the current one and shows
 * position text. It exposes back, complete, cancel and disclaimer taps. Cancel confirmation
 * answers through a callback that carries a choice flag and an optional exception.
 */
using System;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Attestation.Views
{
    public interface IQuestionContainerView : IView
    {
        IObservable<object> BackTap { get; }

        IObservable<object> CompleteTap { get; }

        IObservable<object> CancelTap { get; }

        IObservable<object> DisclaimerTap { get; }

        void OnCancelConfirmation(string title,
                                  string message,
                                  string confirm,
                                  string cancel,
                                  Action<bool, Exception> onSelection);

        void SetCompleteVisible(bool isVisible, string btnText);

        void SetBackButtonVisible(bool isVisible);

        void PopQuestionView(); 

        void PushQuestionView(IQuestionView questionView);

        IQuestionView GetCurrentQuestionView();

        void SetQuestionViewPositionText(string currentViewPosition);

        void ShowDisclaimer(string title, string description, string instructions);
    }
}
