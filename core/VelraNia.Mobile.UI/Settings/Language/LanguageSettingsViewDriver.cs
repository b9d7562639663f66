/*
 * Drives the language settings screen. Services arrive through property injection in the
 * constructor. While the view is shown, a chosen language is first sent back to the view for
 * confirmation. A confirmed choice is reported as an event, stored as the culture and followed by
 * a list reload. Subscriptions are made on appearing and released when the view completes.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using VelraNia.Locale;
using VelraNia.Mobile.UI.Settings.Language.Models;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Helpers;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.AppSettings;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.Views;
using VelraNia.Mobile.Views;

namespace VelraNia.Mobile.UI.Settings.Language
{
    public class LanguageSettingsViewDriver : ViewDriver<ILanguageSettingsView>
    {
        [Inject]
        private ISettingsService _settingsService { get; set; }

        [Inject]
        private ICultureHelper _cultureHelper { get; set; }

        [Inject]
        private IReportingService _reportingService { get; set; }

        private IDisposable _languageChanged;
        private IDisposable _languageConfirmed;

        public LanguageSettingsViewDriver(ILanguageSettingsView view)
        {
            // Fills the [Inject]-marked properties above, which nothing else in this class sets.
            ServiceInjector.InjectProperties(this);
            SetView(view);
        }

        protected override void OnViewAppeared(ILanguageSettingsView view)
        {
            base.OnViewAppeared(view);
            // Disposed before resubscribing, so repeated appearances never stack handlers.
            _languageChanged?.Dispose();
            _languageChanged = 
                view.LanguageChanged
                    .Subscribe(OnLanguageChanged);

            _languageConfirmed?.Dispose();
            _languageConfirmed = 
                view.LanguageConfirmed
                    .Subscribe(OnLanguageConfirmed);

            view.LoadData(_cultureHelper.GetLanguages());
        }

        protected override void OnViewCompleted()
        {
            base.OnViewCompleted();
            _languageChanged?.Dispose();
            _languageChanged = null;

            _languageConfirmed?.Dispose();
            _languageConfirmed = null;
        }

        private void OnLanguageChanged(LanguageOption languageOption)
        {
            // A selection isn't applied directly; the confirmed choice returns through
            // LanguageConfirmed.
            View.ConfirmChoice(languageOption);
        }

        private void OnLanguageConfirmed(LanguageOption languageOption)
        {
            try
            {
                _reportingService.Event("Language Changed", new Dictionary<string, string>()
                {
                    { "Language" , languageOption.Option },
                    { "Culture" , languageOption.Name }
                });
                // Stores the culture Name, not the display Option text.
                _settingsService.SetCultureInfo(languageOption.Name, true);
                View.LoadData(_cultureHelper.GetLanguages());
                View.ReloadView();
            }
            catch (Exception)
            {
            }
        }
    }
}
