using System;
using System.Collections;
using System.Collections.Generic;

namespace VelraNia.Mobile.WebApi
{
	public class CSRequestHeaders : IRequestHeaders
	{
		public const string EmailHeader = "Email";
		public const string TokenHeader = "Token";

		/// <summary>
		/// Header names are case-insensitive, so "token" and "Token" are the same entry.
		/// </summary>
		private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public string this[string headerName]
		{
			// A missing header reads as null rather than throwing.
			get { return _headers.TryGetValue(headerName, out var value) ? value : null; }
			// This adds or overwrites. Assigning null keeps the entry with a null value; use
			// RemoveHeader to drop it.
			set { _headers[headerName] = value; }
		}

		public bool ContainsHeader(string headerName) => _headers.ContainsKey(headerName);

		public void AddOrReplaceUserHeaders(string email, string token)
		{
			this[EmailHeader] = email;
			this[TokenHeader] = token;
		}

		public bool RemoveHeader(string headerName) => _headers.Remove(headerName);

		public void RemoveUserHeaders()
		{
			RemoveHeader(EmailHeader);
			RemoveHeader(TokenHeader);
		}

		public void AddDeviceInfoHeaders(string os, string osVersion, string appVersion, string deviceModel, string appName)
		{
			this["OS"] = os;
			this["OSVersion"] = osVersion;
			this["AppVersion"] = appVersion;
			this["DeviceModel"] = deviceModel;
			this["AppName"] = appName;
		}

		/// <summary>
		/// This enumerates the live dictionary, so do not change headers while iterating.
		/// </summary>
		public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _headers.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
