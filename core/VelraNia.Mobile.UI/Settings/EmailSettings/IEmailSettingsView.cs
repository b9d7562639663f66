/*
 * Email settings screen: one EmailSettingsViewModel fills both the pickers and the labels and
 * comes back on save, with alert and loading hooks.
 */
using System;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Settings.EmailSettings
{
    public interface IEmailSettingsView : IView
    {
        public IObservable<EmailSettingsViewModel> SaveButtonTapped { get; }

        void LoadPickerData(EmailSettingsViewModel viewModel);

        void SetLabels(EmailSettingsViewModel viewModel);

        void ShowAlert(string title, string message);

        void ShowLoading(string text);

        void HideLoading();
    }
}
