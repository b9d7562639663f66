/*
 * Extension helpers for Android views and platform types: they connect view clicks to Rx observers
 * or plain actions, run slide, fade and shake animations from resources, tint compound drawables,
 * align a Chronometer with a UTC start time, check Google Play services and convert an Android
 * Location into a GpsTrakLocation. The methods share no state. Most return quietly when the view
 * or its Context is null. A View keeps only one click listener, so the click helpers replace any
 * listener set before, and GetOnClickObservable is built on SetOnClickObserver.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using System;
using System.Linq;
using System.Reactive.Linq;
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.Helpers;
using VelraNia.Support.Droid;
using VelraNia.Mobile.Droid.Common;
using AndroidApp = Android.App.Application;

using ActivityCompat = AndroidX.Core.App.ActivityCompat;
using ContextCompat = AndroidX.Core.Content.ContextCompat;

namespace VelraNia.Mobile.Droid.Common
{
	public static partial class Extensions
	{
		/// <summary>
		/// The Unix epoch, fixed as UTC.
		/// </summary>
		static readonly DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// A null view gives a no-op disposable and changes nothing. A null observer clears the
		/// view's click listener and also returns a no-op disposable. Otherwise the new
		/// OnClickObserver replaces any earlier listener and is itself returned, so disposing the
		/// result disposes that listener object.
		/// </summary>
		public static IDisposable SetOnClickObserver(this Android.Views.View view, IObserver<Android.Views.View> observer)
		{
			if (view == null)
				return new DisposableAction(() => { });

			if (observer == null)
			{
				view.SetOnClickListener(null);
				return new DisposableAction(() => { });
			}

			else
			{
				var listener = new OnClickObserver(observer);
				view.SetOnClickListener(listener);
				return listener;
			}
		}

		/// <summary>
		/// Same contract as the View overload, but for an IObserver&lt;object&gt;.
		/// </summary>
		public static IDisposable SetOnClickObserver(this Android.Views.View view, IObserver<object> observer)
		{
			if (view == null)
				return new DisposableAction(() => { });

			if (observer == null)
			{
				view.SetOnClickListener(null);
				return new DisposableAction(() => { });
			}

			else
			{
				var listener = new OnClickObserver(observer);
				view.SetOnClickListener(listener);
				return listener;
			}
		}

		/// <summary>
		/// Cold observable: nothing is attached until someone subscribes. Each subscription
		/// installs its own listener through SetOnClickObserver, so a second subscriber replaces
		/// the first one's listener on the view. A null view gives an observable that completes at
		/// once without emitting.
		/// </summary>
		public static IObservable<Android.Views.View> GetOnClickObservable(this Android.Views.View view)
		{
			return view == null
			    ? Observable.Empty<Android.Views.View>()
			    : Observable.Create<Android.Views.View>(obs =>
			    {
			        var sub = view.SetOnClickObserver(obs);
			        // Unsubscribing disposes the handle that SetOnClickObserver returned.
			        return () => sub.Dispose();
			    });

		}

		/// <summary>
		/// Plain-delegate counterpart of SetOnClickObserver with the same null rules. Nothing is
		/// returned, so the listener set here can only be removed by setting another one or a null
		/// action.
		/// </summary>
		public static void SetOnClickAction(this Android.Views.View view, Action<Android.Views.View> onClick)
		{
			if (view == null)
				return;

			if (onClick == null)
			{
				view.SetOnClickListener(null);
				return;
			}
			else
			{
				view.SetOnClickListener(new OnClickListener(onClick));
			}
		}

		/// <summary>
		/// Chronometer.Base is measured on the SystemClock.ElapsedRealtime clock. Base is set so
		/// the display reads the time passed since utcStart. The chronometer is not started, and it
		/// is returned for chaining, or null for a null source.
		/// </summary>
		public static Chronometer SetUtcTimer(this Chronometer source, DateTime utcStart)
		{
			if (source == null)
				return null;

			var elapsed = Android.OS.SystemClock.ElapsedRealtime();
			var durationSoFar = (DateTime.UtcNow - utcStart);
			// Example: utcStart 90 s ago and ElapsedRealtime 500000 ms give Base 410000, so the
			// chronometer shows 01:30.
			source.Base = elapsed - (long)durationSoFar.TotalMilliseconds;
			return source;
		}

		/// <summary>
		/// The slide and fade helpers each load an animation resource and start it on the view.
		/// Loading needs a Context, hence the early return. Show variants attach
		/// ShowAnimationListener. Hide variants attach HideAnimationListener, and the ones named
		/// Gone differ only by passing true as its flag.
		/// </summary>
		public static void SlideInFromRight(this Android.Views.View view)
		{
			if (view == null || view.Context == null) return;

			var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(view.Context, Resource.Animation.enter_from_right);
			animation.SetAnimationListener(new ShowAnimationListener(view));
			view.StartAnimation(animation);
		}

		public static void SlideInFromLeft(this Android.Views.View view)
		{
			if (view == null || view.Context == null) return;

			var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(view.Context, Resource.Animation.enter_from_left);
			animation.SetAnimationListener(new ShowAnimationListener(view));
			view.StartAnimation(animation);
		}

		public static void SlideInFromTop(this Android.Views.View view)
		{
			if (view == null || view.Context == null) return;

			var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(view.Context, Resource.Animation.enter_from_top);
			animation.SetAnimationListener(new ShowAnimationListener(view));
			view.StartAnimation(animation);
		}

		public static void SlideInFromBottom(this Android.Views.View view)
		{
			if (view == null || view.Context == null) return;

			var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(view.Context, Resource.Animation.enter_from_bottom);
			animation.SetAnimationListener(new ShowAnimationListener(view));
			view.StartAnimation(animation);
		}

		public static void SlideOutToBottom(this Android.Views.View view)
		{
			if (view == null || view.Context == null) return;

			var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(view.Context, Resource.Animation.exit_to_bottom);
			animation.SetAnimationListener(new HideAnimationListener(view, false));
			view.StartAnimation(animation);
		}

		public static void SlideOutToBottomGone(this Android.Views.View view)
		{
			if (view == null || view.Context == null) return;

			var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(view.Context, Resource.Animation.exit_to_bottom);
			animation.SetAnimationListener(new HideAnimationListener(view, true));
			view.StartAnimation(animation);
		}
		public static void SlideOutToTopGone(this Android.Views.View view)
		{
			if (view == null || view.Context == null) return;

			var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(view.Context, Resource.Animation.exit_to_top);
			animation.SetAnimationListener(new HideAnimationListener(view, true));
			view.StartAnimation(animation);

		}

		public static void SlideOutToRight(this Android.Views.View view)
		{
			if (view == null || view.Context == null) return;

			var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(view.Context, Resource.Animation.exit_to_right);
			animation.SetAnimationListener(new HideAnimationListener(view, false));
			view.StartAnimation(animation);
		}

		public static void SlideOutToRightGone(this Android.Views.View view)
		{
			if (view == null || view.Context == null) return;

			var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(view.Context, Resource.Animation.exit_to_right);
			animation.SetAnimationListener(new HideAnimationListener(view, true));
			view.StartAnimation(animation);
		}

		public static void SlideOutToLeft(this Android.Views.View view)
		{
			if (view == null || view.Context == null) return;

			var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(view.Context, Resource.Animation.exit_to_left);
			animation.SetAnimationListener(new HideAnimationListener(view, false));
			view.StartAnimation(animation);
		}

		/// <summary>
		/// Uses the platform's built-in fade resource, not the app's own animations.
		/// </summary>
		public static void FadeIn(this Android.Views.View view)
		{
			if (view == null || view.Context == null) return;

			var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(view.Context, Android.Resource.Animation.FadeIn);
			animation.SetAnimationListener(new ShowAnimationListener(view));
			view.StartAnimation(animation);
		}

		public static void FadeOut(this Android.Views.View view)
		{
			if (view == null || view.Context == null) return;

			var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(view.Context, Android.Resource.Animation.FadeOut);
			animation.SetAnimationListener(new HideAnimationListener(view, false));
			view.StartAnimation(animation);
		}

		public static void FadeOutGone(this Android.Views.View view)
		{
			if (view == null || view.Context == null) return;

			var animation = Android.Views.Animations.AnimationUtils.LoadAnimation(view.Context, Android.Resource.Animation.FadeOut);
			animation.SetAnimationListener(new HideAnimationListener(view, true));
			view.StartAnimation(animation);
		}

		// Checks for google play service installed if not shows error
		public static bool CheckGoogleApiAvailabily(this Android.Gms.Common.GoogleApiAvailability googleApiAvailability, Activity activity, int requestCode)
		{
			// The check uses the instance passed in, but the error dialog comes from
			// GoogleApiAvailability.Instance, with requestCode handed to it. Any status other than
			// Success shows the dialog and returns false.
			int isGooglePlayServicesAvailable = googleApiAvailability.IsGooglePlayServicesAvailable(AndroidApp.Context);
			if (isGooglePlayServicesAvailable != Android.Gms.Common.ConnectionResult.Success)
			{
				Android.Gms.Common.GoogleApiAvailability.Instance.GetErrorDialog(activity, isGooglePlayServicesAvailable, requestCode).Show();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Plays the shake with no listener, so the view's visibility is left as it is.
		/// </summary>
		public static void Shake(this Android.Views.View view)
		{
			if (view == null || view.Context == null) return;
			var shakeAnim = Android.Views.Animations.AnimationUtils.LoadAnimation(view.Context, Resource.Animation.shake);
			view.StartAnimation(shakeAnim);
		}

		/// <summary>
		/// CompoundDrawableTintList exists only from API 23. Older devices instead get a SrcIn
		/// colour filter on each compound drawable.
		/// </summary>
		public static void SafeSetCompoundDrableTintColorResource(this TextView source, int colorResourceId)
		{
			if (source == null)
				return;

			if ((int)Android.OS.Build.VERSION.SdkInt < 23)
			{
				// Both the absolute and the relative drawable sets are covered, and empty slots
				// are skipped.
				var drawables = source.GetCompoundDrawables().Concat(source.GetCompoundDrawablesRelative()).Where(d => d != null);
				var color = new Android.Graphics.Color(ContextCompat.GetColor(source.Context, colorResourceId));
				foreach (var drawable in drawables)
				{
					drawable.SetColorFilter(color, Android.Graphics.PorterDuff.Mode.SrcIn);
				}
			}
			else
			{
				// From API 23 the tint list from the resource is set on the view itself.
				var tint = ContextCompat.GetColorStateList(source.Context, colorResourceId);
				source.CompoundDrawableTintList = tint;
			}
		}

		/// <summary>
		/// Location.Time is milliseconds since the Unix epoch. IsFromMockProvider exists only from
		/// API 18, so older devices always report the location as not mocked.
		/// </summary>
		public static GpsTrakLocation ToGeoLocation(this Android.Locations.Location location)
		{
			if ((int)Android.OS.Build.VERSION.SdkInt < 18)
			{
				return new GpsTrakLocation(location.Latitude, location.Longitude, location.Accuracy, ConvertToDateTime(location.Time), false);
			}
			else
			{
				return new GpsTrakLocation(location.Latitude, location.Longitude, location.Accuracy, ConvertToDateTime(location.Time), location.IsFromMockProvider);
			}
		}
	}
}
