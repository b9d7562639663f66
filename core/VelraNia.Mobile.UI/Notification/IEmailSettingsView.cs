/*
 * Contract for an email settings screen that emits its view model when save is tapped, fills
 * pickers and labels, and shows alerts and loading.
 */
using System;

namespace VelraNia.Mobile.UI.Notification
{
    public interface IEmailSettingsView : VelraNia.Mobile.Views.IView
    {
        IObservable<EmailSettingsViewModel> SaveButtonTapped { get; }
        void LoadPickerData(EmailSettingsViewModel viewModel);
        void SetLabels(EmailSettingsViewModel viewModel);
        void ShowAlert(string title, string message);
        void ShowLoading(string text);
        void HideLoading();
    }
}
