using System;

namespace VelraNia.Mobile.Services.DataPersistence
{
    public interface IKeyValueStore
    {
        bool GetBoolean(string key, bool defaultValue = false);
        int GetInt(string key, int defaultValue = 0);
        long GetLong(string key, long defaultValue = 0L);
        string GetString(string key, string defaultValue = null);
        float GetFloat(string key, float defaultValue = 0f);
        double GetDouble(string key, double defaultValue = 0);
        decimal GetDecimal(string key, decimal defaultValue = 0);
        /// <summary>
        /// default(DateTime) is DateTime.MinValue, so a caller that passes no default should test
        /// for that value rather than null.
        /// </summary>
        DateTime GetDateTime(string key, DateTime defaultValue = default(DateTime));
        /// <summary>
        /// For reference types the default is null.
        /// </summary>
        T GetObject<T>(string key, T defaultValue = default(T));

        void Set(string key, bool value);
        void Set(string key, int value);
        void Set(string key, long value);
        void Set(string key, string value);
        void Set(string key, float value);
        void Set(string key, double value);
        void Set(string key, decimal value);
        void Set(string key, DateTime value);
        void SetObject<T>(string key, T value);

        void Remove(string key);
        bool ContainsKey(string key);
    }
}
