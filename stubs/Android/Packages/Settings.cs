// Stand-in for the Plugin.Settings package (Android-only, not served here): the values are kept in the app's default
// shared preferences of the host ("<package>_preferences"), which the host writes to its data directory.
using System;
using System.Globalization;
using Android.Content;
using Android.Runtime;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
	public interface ISettings
	{
		string GetValueOrDefault(string key, string defaultValue);
		bool GetValueOrDefault(string key, bool defaultValue);
		int GetValueOrDefault(string key, int defaultValue);
		long GetValueOrDefault(string key, long defaultValue);
		float GetValueOrDefault(string key, float defaultValue);
		double GetValueOrDefault(string key, double defaultValue);
		decimal GetValueOrDefault(string key, decimal defaultValue);
		DateTime GetValueOrDefault(string key, DateTime defaultValue);
		bool AddOrUpdateValue(string key, string value);
		bool AddOrUpdateValue(string key, bool value);
		bool AddOrUpdateValue(string key, int value);
		bool AddOrUpdateValue(string key, long value);
		bool AddOrUpdateValue(string key, float value);
		bool AddOrUpdateValue(string key, double value);
		bool AddOrUpdateValue(string key, decimal value);
		bool AddOrUpdateValue(string key, DateTime value);
		void Remove(string key);
		bool Contains(string key);
	}
}

namespace Plugin.Settings
{
	public static class CrossSettings
	{
		public static ISettings Current { get; } = new SettingsImplementation();

		private sealed class SettingsImplementation : ISettings
		{
			private static ISharedPreferences Preferences => SharedPreferences.Get(AndroidHost.PackageName + "_preferences");

			public string GetValueOrDefault(string key, string defaultValue) => Preferences.GetString(key, defaultValue);
			public bool GetValueOrDefault(string key, bool defaultValue) => Preferences.GetBoolean(key, defaultValue);
			public int GetValueOrDefault(string key, int defaultValue) => Preferences.GetInt(key, defaultValue);
			public long GetValueOrDefault(string key, long defaultValue) => Preferences.GetLong(key, defaultValue);
			public float GetValueOrDefault(string key, float defaultValue) => Preferences.GetFloat(key, defaultValue);
			public double GetValueOrDefault(string key, double defaultValue) => double.TryParse(Preferences.GetString(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
			public decimal GetValueOrDefault(string key, decimal defaultValue) => decimal.TryParse(Preferences.GetString(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
			public DateTime GetValueOrDefault(string key, DateTime defaultValue) => Preferences.Contains(key) ? DateTime.FromBinary(Preferences.GetLong(key, 0)) : defaultValue;

			public bool AddOrUpdateValue(string key, string value) => Preferences.Edit().PutString(key, value).Commit();
			public bool AddOrUpdateValue(string key, bool value) => Preferences.Edit().PutBoolean(key, value).Commit();
			public bool AddOrUpdateValue(string key, int value) => Preferences.Edit().PutInt(key, value).Commit();
			public bool AddOrUpdateValue(string key, long value) => Preferences.Edit().PutLong(key, value).Commit();
			public bool AddOrUpdateValue(string key, float value) => Preferences.Edit().PutFloat(key, value).Commit();
			public bool AddOrUpdateValue(string key, double value) => Preferences.Edit().PutString(key, value.ToString("R", CultureInfo.InvariantCulture)).Commit();
			public bool AddOrUpdateValue(string key, decimal value) => Preferences.Edit().PutString(key, value.ToString(CultureInfo.InvariantCulture)).Commit();
			public bool AddOrUpdateValue(string key, DateTime value) => Preferences.Edit().PutLong(key, value.ToBinary()).Commit();

			public void Remove(string key) => Preferences.Edit().Remove(key).Commit();
			public bool Contains(string key) => Preferences.Contains(key);
		}
	}
}
