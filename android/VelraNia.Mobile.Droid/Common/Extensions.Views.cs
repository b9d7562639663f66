using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using System;
using System.Collections.Generic;
using System.Linq;

using ContextCompat = AndroidX.Core.Content.ContextCompat;

namespace VelraNia.Mobile.Droid.Common
{
	public static partial class Extensions
	{
		/// <summary>
		/// A null activity makes this a no-op.
		/// </summary>
		public static void DismissKeyboard(this View view, Activity activity)
		{
			var inputMethodManager = activity?.GetSystemService(Context.InputMethodService) as InputMethodManager;
			inputMethodManager?.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
		}

		/// <summary>
		/// Duration and offset are in milliseconds. A null view or context does nothing.
		/// </summary>
		public static void FadeIn(this View view, long duration, long startOffset = 0)
		{
			if (view == null || view.Context == null) return;

			var animation = AnimationUtils.LoadAnimation(view.Context, Android.Resource.Animation.FadeIn);
			animation.Duration = duration;
			animation.StartOffset = startOffset;
			animation.SetAnimationListener(new ShowAnimationListener(view));
			view.StartAnimation(animation);
		}

		public static void FadeOut(this View view, long duration, long startOffset = 0)
		{
			if (view == null || view.Context == null) return;

			var animation = AnimationUtils.LoadAnimation(view.Context, Android.Resource.Animation.FadeOut);
			animation.Duration = duration;
			animation.StartOffset = startOffset;
			animation.SetAnimationListener(new HideAnimationListener(view, false));
			view.StartAnimation(animation);
		}

		public static Color GetResourceColor(this Context context, int id)
		{
			return new Color(ContextCompat.GetColor(context, id));
		}

		/// <summary>
		///     The items keyed by their row (position) in the sequence, as the list adapters hold them.
		/// </summary>
		public static Dictionary<int, T> IndexedByRow<T>(this IEnumerable<T> source)
		{
			// Example: ["a","b"] becomes {0:"a", 1:"b"}. Row numbers are unique, so the keys never
			// collide.
			return source.Select((item, row) => (item, row)).ToDictionary(x => x.row, x => x.item);
		}

		public static decimal DoubleDigitRounded(this decimal value)
		{
			// Math.Round defaults to banker's rounding: 2.345 becomes 2.34, while 2.355 becomes
			// 2.36.
			return Math.Round(value, 2);
		}

		private static DateTime ConvertToDateTime(long millisecondsSinceEpoch)
		{
			// The input is milliseconds since the Unix epoch, and the result has UTC kind.
			return DateTimeOffset.FromUnixTimeMilliseconds(millisecondsSinceEpoch).UtcDateTime;
		}
	}
}
