/*
 * Wraps the Plugin.Settings CrossSettings store as a key-value store. Typed getters and setters
 * pass straight through to it, while any other object is saved as a JSON string with
 * Newtonsoft.Json. GetObject reads back the text written by SetObject, so one key should be
 * written and read through the same pair. Typed values and objects share one key space, and Remove
 * and ContainsKey act on both.
 */
using System;
using VelraNia.Mobile.Services.DataPersistence;
using Newtonsoft.Json;
using Plugin.Settings;

namespace VelraNia.Mobile.Data
{
    public class KeyValueStore : IKeyValueStore
    {
        /// <summary>
        /// Each getter returns its defaultValue when the key is absent from the settings store.
        /// </summary>
        public bool GetBoolean(string key, bool defaultValue = false) => CrossSettings.Current.GetValueOrDefault(key, defaultValue);

        public int GetInt(string key, int defaultValue = 0) => CrossSettings.Current.GetValueOrDefault(key, defaultValue);

        public long GetLong(string key, long defaultValue = 0) => CrossSettings.Current.GetValueOrDefault(key, defaultValue);

        public string GetString(string key, string defaultValue = null) => CrossSettings.Current.GetValueOrDefault(key, defaultValue);

        public float GetFloat(string key, float defaultValue = 0) => CrossSettings.Current.GetValueOrDefault(key, defaultValue);

        public double GetDouble(string key, double defaultValue = 0) => CrossSettings.Current.GetValueOrDefault(key, defaultValue);

        public decimal GetDecimal(string key, decimal defaultValue = 0) => CrossSettings.Current.GetValueOrDefault(key, defaultValue);

        public DateTime GetDateTime(string key, DateTime defaultValue = default(DateTime)) => CrossSettings.Current.GetValueOrDefault(key, defaultValue);

        /// <summary>
        /// A null key throws before the store is touched. A missing key or an empty stored string
        /// returns defaultValue, and any other text is deserialized as T.
        /// </summary>
        public T GetObject<T>(string key, T defaultValue = default(T))
        {
            if(key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // Reading with an empty-string default lets an absent key fall into the IsNullOrEmpty
            // branch below.
            var value = CrossSettings.Current.GetValueOrDefault(key, string.Empty);
            return string.IsNullOrEmpty(value) ? defaultValue : JsonConvert.DeserializeObject<T>(value);
        }

        public void Set(string key, bool value) => CrossSettings.Current.AddOrUpdateValue(key, value);

        public void Set(string key, int value) => CrossSettings.Current.AddOrUpdateValue(key, value);

        public void Set(string key, long value) => CrossSettings.Current.AddOrUpdateValue(key, value);

        public void Set(string key, string value) => CrossSettings.Current.AddOrUpdateValue(key, value);

        public void Set(string key, float value) => CrossSettings.Current.AddOrUpdateValue(key, value);

        public void Set(string key, double value) => CrossSettings.Current.AddOrUpdateValue(key, value);

        public void Set(string key, decimal value) => CrossSettings.Current.AddOrUpdateValue(key, value);

        public void Set(string key, DateTime value) => CrossSettings.Current.AddOrUpdateValue(key, value);

        public void SetObject<T>(string key, T value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // A null value is handed to the store as a null string instead of being serialized.
            var serialized = value == null ? null : JsonConvert.SerializeObject(value);
            CrossSettings.Current.AddOrUpdateValue(key, serialized);
        }


        public void Remove(string key) => CrossSettings.Current.Remove(key);

        public bool ContainsKey(string key) => CrossSettings.Current.Contains(key);
    }
}
