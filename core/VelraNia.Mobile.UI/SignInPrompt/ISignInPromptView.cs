/*
 * Prompt screen whose content depends on PromptType. It emits the ask tap and a permission result,
 * and takes header, body, button text, image and location requirement flags. It dismisses with a
 * setRoot flag.
 */
using VelraNia.Mobile.Views;
using System;

namespace VelraNia.Mobile.UI.SignInPrompt
{
    public interface ISignInPromptView : IView
    {
        IObservable<object> AskPermissionTapped { get; }

        IObservable<bool> PermissionGrantedObs { get; }

        void DismissView(bool setRoot);

        void SetPromptHeaderText(string headerText);

        void SetPromptBodyText(string bodyText);

        void SetPromptButtonText(string btnText);

        void SetPromptImageView(PromptType promptType);

        void SetLocationVariables(bool isLocationRequired, bool isGPSTrakEnabled);
    }
}
