using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.InputMethods;
using System;

using ContextCompat = AndroidX.Core.Content.ContextCompat;

namespace VelraNia.Mobile.Droid.Common
{
	public static partial class Extensions
	{
		public static void DismissKeyboard(this View view, Activity activity)
		{
			var inputMethodManager = activity?.GetSystemService(Context.InputMethodService) as InputMethodManager;
			inputMethodManager?.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
		}

		public static Color GetResourceColor(this Context context, int id)
		{
			return new Color(ContextCompat.GetColor(context, id));
		}

		private static DateTime ConvertToDateTime(long millisecondsSinceEpoch)
		{
			return DateTimeOffset.FromUnixTimeMilliseconds(millisecondsSinceEpoch).UtcDateTime;
		}
	}
}
