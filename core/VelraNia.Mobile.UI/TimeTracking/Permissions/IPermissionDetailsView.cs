/*
 * Defines the permission kinds and the contract of a screen that explains a permission and asks
 * for it. Taps and the grant result come out as observables, while texts, button visibility and
 * dialogs go in through methods.
 */
using System;
using VelraNia.Mobile.Views;

#nullable enable

namespace VelraNia.Mobile.UI.TimeTracking.Permissions
{
    public enum PermissionType
    {
        LocationMandatory,
        LocationOptional,
        Notification,
        /// <summary>
        /// Every name from here on is an alias of value 0 or 1. A switch therefore cannot use two
        /// names of the same value as separate cases.
        /// </summary>
        Location = LocationMandatory,
        LocationPermission = LocationMandatory,
        GPSTrak = LocationMandatory,
        BackgroundLocation = LocationOptional,
        BackgroundLocationPermission = LocationOptional,
        SelfCheck = LocationOptional
    }

    public interface IPermissionDetailsView : IView
    {
        IObservable<object> LearnMoreTapped { get; }

        IObservable<object> AskPermissionTapped { get; }

        IObservable<bool> PermissionGrantedObs { get; }

        void DismissView(bool setRoot);

        void SetPermissionHeaderText(string headerText);

        void SetPermissionBodyText(string bodyText);

        void SetPermissionButtonText(string btnText);

        void ShowLearnMoreButton(bool show);

        void SetLearnMoreBtnText(string learnMoreTxt);

        void ShowSettingsDialog();

        void ShowBackButton(bool showBackButton);

        void SetLocationVariables(bool isLocationRequired, bool isGPSTrakEnabled);

        void ShowLearnMoreView();
    }
}
