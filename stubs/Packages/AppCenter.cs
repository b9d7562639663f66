// Stand-in for the Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes packages
// (not served here): the reporting service is not rebuilt; these calls only keep what they were given.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
	public static class AppCenter
	{
		public static string AppSecret { get; private set; }

		public static string UserId { get; private set; }

		public static void Start(string appSecret, params Type[] services) => AppSecret = appSecret;

		public static void SetUserId(string userId) => UserId = userId;
	}
}

namespace Microsoft.AppCenter.Analytics
{
	public static class Analytics
	{
		public static void TrackEvent(string name, IDictionary<string, string> properties = null)
		{
		}
	}
}

namespace Microsoft.AppCenter.Crashes
{
	public static class Crashes
	{
		public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
		{
		}
	}
}
