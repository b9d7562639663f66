/*
 * Contract for the settings list. Settings maps string keys to SettingsItem entries, and each
 * On…Tapped method receives the tapped item for one kind of setting.
 */
using System.Collections.Generic;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.AppSettings;

namespace VelraNia.Mobile.Views
{
    public interface ISettingsIndexView : IView
    {
        /// <summary>
        /// Dictionary enumeration order is not guaranteed, so the order in which keys are shown
        /// depends on the implementation.
        /// </summary>
        Dictionary<string, IEnumerable<SettingsItem>> Settings { get; set; }

        void OnFeedbackTapped(SettingsItem item);

        void OnSyncTapped(SettingsItem item);

        void OnSortingTapped(SettingsItem item);

        void OnNearbyJobsSelectionTapped(SettingsItem item);

        void OnCompanySettingsTapped(SettingsItem item);

        void OnLogoutTapped(SettingsItem item);

        void OnClockedInNotificationSettingsTapped(SettingsItem item);

        void OnEmployeeReminderTapped(SettingsItem item);

        void OnEmailSettingsTapped(SettingsItem item);

        void OnLanguageTapped(SettingsItem item);

    }
}
