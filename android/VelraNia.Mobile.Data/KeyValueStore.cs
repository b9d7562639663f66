/*
 * Stores typed values under string keys through the Plugin.Settings store exposed as
 * CrossSettings.Current. Every primitive getter and setter passes straight through to
 * GetValueOrDefault or AddOrUpdateValue, so a missing key yields the caller's default. Objects are
 * kept as JSON strings: SetObject serializes with Newtonsoft.Json and GetObject parses the stored
 * text back. Remove and ContainsKey act on the same store, so they apply to primitive and object
 * entries alike.
 */
namespace VelraNia.Mobile.Data
{
	using VelraNia.Mobile.Services.DataPersistence;
	using DateTime = System.DateTime;
	using Newtonsoft.Json;
	using Plugin.Settings;
	using Plugin.Settings.Abstractions;
	using System;

	public class KeyValueStore : IKeyValueStore
	{
		#region IKeyValueStore Members

		public bool GetBoolean(string key, bool defaultValue = false)
		{
			return CrossSettings.Current.GetValueOrDefault(key, defaultValue);
		}

		public int GetInt(string key, int defaultValue = 0)
		{
			return CrossSettings.Current.GetValueOrDefault(key, defaultValue);
		}

		public long GetLong(string key, long defaultValue = 0L)
		{
			return CrossSettings.Current.GetValueOrDefault(key, defaultValue);
		}

		public string GetString(string key, string defaultValue = null)
		{
			return CrossSettings.Current.GetValueOrDefault(key, defaultValue);
		}

		public float GetFloat(string key, float defaultValue = 0f)
		{
			return CrossSettings.Current.GetValueOrDefault(key, defaultValue);
		}

		public double GetDouble(string key, double defaultValue = 0)
		{
			return CrossSettings.Current.GetValueOrDefault(key, defaultValue);
		}

		public decimal GetDecimal(string key, decimal defaultValue = 0)
		{
			return CrossSettings.Current.GetValueOrDefault(key, defaultValue);
		}

		public System.DateTime GetDateTime(string key, DateTime defaultValue = default(DateTime))
		{
			return CrossSettings.Current.GetValueOrDefault(key, defaultValue);
		}

		/// <summary>
		/// A null key throws before the store is read. Any JSON parse failure propagates to the
		/// caller.
		/// </summary>
		public T GetObject<T>(string key, T defaultValue = default(T))
		{
			if (key == null) { throw new ArgumentNullException(nameof(key)); }

			// Reading with an empty-string default makes a missing key and a stored empty string
			// look the same. Both return defaultValue, so defaultValue is never passed to the JSON
			// parser.
			var value = CrossSettings.Current.GetValueOrDefault(key, string.Empty);
			if (string.IsNullOrEmpty(value)) { return defaultValue; }

			// For example, stored text {"A":1} becomes a T with A = 1. Stored text null yields
			// default(T), not defaultValue.
			return JsonConvert.DeserializeObject<T>(value);
		}

		public void Set(string key, bool value)
		{
			CrossSettings.Current.AddOrUpdateValue(key, value);
		}

		public void Set(string key, int value)
		{
			CrossSettings.Current.AddOrUpdateValue(key, value);
		}

		public void Set(string key, long value)
		{
			CrossSettings.Current.AddOrUpdateValue(key, value);
		}

		public void Set(string key, string value)
		{
			CrossSettings.Current.AddOrUpdateValue(key, value);
		}

		public void Set(string key, float value)
		{
			CrossSettings.Current.AddOrUpdateValue(key, value);
		}

		public void Set(string key, double value)
		{
			CrossSettings.Current.AddOrUpdateValue(key, value);
		}

		public void Set(string key, decimal value)
		{
			CrossSettings.Current.AddOrUpdateValue(key, value);
		}

		public void Set(string key, DateTime value)
		{
			CrossSettings.Current.AddOrUpdateValue(key, value);
		}

		public void SetObject<T>(string key, T value)
		{
			// A null key throws, as in GetObject.
			if (key == null) { throw new ArgumentNullException(nameof(key)); }

			// A null value is written as a null string, not as the JSON text null. Any non-null
			// value is serialized to JSON first.
			var stringValue = value == null ? null : JsonConvert.SerializeObject(value);
			CrossSettings.Current.AddOrUpdateValue(key, stringValue);
		}

		public void Remove(string key)
		{
			CrossSettings.Current.Remove(key);
		}

		public bool ContainsKey(string key)
		{
			return CrossSettings.Current.Contains(key);
		}

		#endregion IKeyValueStore Members
	}
}
