using System.Globalization;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Services.AppSettings
{
    /// <summary>
    /// The user's app settings, kept in the key-value store.
    /// </summary>
    public class SettingsService : ISettingsService
    {
        private const string SavedCultureInfoKey = "SavedCultureInfo";
        private const string ActiveClockNotificationKey = "IsActiveClockNotificationEnabled";

        private readonly IKeyValueStore _keyValueStore;

        public SettingsService(IKeyValueStore keyValueStore)
        {
            _keyValueStore = keyValueStore;
        }

        /// <summary>
        /// Read under ListSortingSetting.KeyName, with a fresh default when nothing is stored.
        /// </summary>
        public ListSortingSetting SortingSetting => GetSetting(ListSortingSetting.KeyName, ListSortingSetting.CreateDefault());

        public string SavedCultureInfo => _keyValueStore.GetString(SavedCultureInfoKey);

        public string DeviceCultureInfo { get; set; }

        /// <summary>
        /// Reads as enabled when the key was never written.
        /// </summary>
        public bool IsActiveClockNotificationEnabled => _keyValueStore.GetBoolean(ActiveClockNotificationKey, true);

        /// <summary>
        /// Keyed by typeof(T).Name, so two types with the same simple name in different namespaces
        /// share one stored entry.
        /// </summary>
        public T GetSetting<T>(T defaultValue)
        {
            return GetSetting(typeof(T).Name, defaultValue);
        }

        public void SetSetting<T>(T value)
        {
            _keyValueStore.SetObject(typeof(T).Name, value);
        }

        /// <summary>
        /// Uses the given culture, or the one the user saved before when this one is not to be saved; where none is
        /// saved, or the device settings are (an empty name), the device's culture.
        /// </summary>
        public void SetCultureInfo(string cultureName, bool save)
        {
            // Saved first, so that the read just below picks up this name.
            if (save)
            {
                _keyValueStore.Set(SavedCultureInfoKey, cultureName);
            }

            var savedCultureInfo = SavedCultureInfo;
            // A stored name wins, then DeviceCultureInfo, then cultureName. For example, with
            // "de-DE" saved and save false, passing "fr-FR" still gives de-DE. GetCultureInfo
            // throws on an unknown name, and on null when all three are null.
            var culture = CultureInfo.GetCultureInfo(string.IsNullOrEmpty(savedCultureInfo) ? DeviceCultureInfo ?? cultureName : savedCultureInfo);
            // Sets both the defaults for threads created later and the culture of the current
            // thread, because the defaults alone leave the running thread unchanged.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
        }

        /// <summary>
        /// A null from the store is replaced by defaultValue, so the result is null only when the
        /// default is.
        /// </summary>
        private T GetSetting<T>(string key, T defaultValue)
        {
            var value = _keyValueStore.GetObject(key, defaultValue);
            return value == null ? defaultValue : value;
        }
    }
}
