using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Services.AppSettings
{
    public interface ISettingsService
    {
        ListSortingSetting SortingSetting { get; }

        string SavedCultureInfo { get; }

        string DeviceCultureInfo { get; set; }

        bool IsActiveClockNotificationEnabled { get; }

        /// <summary>
        /// The implementation keys a typed setting by T's simple name, so each type holds a single
        /// value.
        /// </summary>
        T GetSetting<T>(T defaultValue);

        void SetSetting<T>(T value);

        void SetCultureInfo(string cultureName, bool save);
    }
}
