// Stand-in for the Android host: AndroidX.Core, DrawerLayout, CoordinatorLayout, CardView, Collection. ContextCompat
// reads colours from res/values; every permission is granted; NotificationCompat builds a Notification that keeps its
// texts; FileProvider gives content URIs whose path is the file's path.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		/// <summary>
		/// Every permission reads as granted in this stub, whereas AndroidX reports the
		/// permission's actual grant state.
		/// </summary>
		public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;
		public static int GetColor(Context context, int id) => ResourceTable.GetColor(id);
		public static ColorStateList GetColorStateList(Context context, int id) => ColorStateList.ValueOf(new Color(GetColor(context, id)));
		public static Drawable GetDrawable(Context context, int id) => new Drawable { ResourceId = id };
	}

	public class FileProvider : ContentProvider
	{
		public Application Application => AndroidHost.Application;

		/// <summary>
		/// The file's absolute path is appended unchanged to the authority. The real FileProvider
		/// maps the path through its configured path roots and throws for a file outside them.
		/// </summary>
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
			=> Android.Net.Uri.Parse("content://" + authority + file.AbsolutePath);

		public override bool OnCreate() => true;
		public override Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) => null;
		public override string GetType(Android.Net.Uri uri) => null;
		public override Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values) => null;
		public override int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs) => 0;
		public override int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs) => 0;
	}
}

namespace AndroidX.Core.Content.Resources
{
	public static class ResourcesCompat
	{
		/// <summary>
		/// The font id is ignored and the default typeface is returned, whereas AndroidX loads the
		/// font resource.
		/// </summary>
		public static Typeface GetFont(Context context, int id) => Typeface.Default;
	}
}

namespace AndroidX.Core.App
{
	public static class ActivityCompat
	{
		/// <summary>Every permission is granted: the activity hears so on the main looper.</summary>
		public static void RequestPermissions(global::Android.App.Activity activity, string[] permissions, int requestCode)
			=> Looper.MainLooper.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));

		/// <summary>
		/// Always false here. AndroidX returns true after the user has denied the permission once.
		/// </summary>
		public static bool ShouldShowRequestPermissionRationale(global::Android.App.Activity activity, string permission) => false;
	}

	public static class NotificationCompat
	{
		public abstract class Style : Java.Lang.Object
		{
			internal abstract void Apply(Notification notification);
		}

		public class BigTextStyle : Style
		{
			private string _text;
			private string _title;
			private string _summary;

			public BigTextStyle BigText(string cs) { _text = cs; return this; }
			public BigTextStyle SetBigContentTitle(string title) { _title = title; return this; }
			public BigTextStyle SetSummaryText(string cs) { _summary = cs; return this; }

			internal override void Apply(Notification notification)
			{
				notification.BigText = _text;
				if (_title != null)
					notification.Title = _title;
				if (_summary != null)
					notification.SubText = _summary;
			}
		}

		public class Action : Java.Lang.Object
		{
			public Action(int icon, string title, PendingIntent intent) { Title = title; Intent = intent; }

			public string Title { get; }
			public PendingIntent Intent { get; }
		}

		/// <summary>Builds a Notification that keeps its title, texts, intents and actions.</summary>
		public class Builder : Java.Lang.Object
		{
			private readonly Notification _notification = new Notification();
			private Style _style;

			public Builder(Context context, string channelId) { _notification.ChannelId = channelId; }

			public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
			public Builder SetContentText(string text) { _notification.Text = text; return this; }
			public Builder SetSubText(string text) { _notification.SubText = text; return this; }
			public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
			public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
			public Builder SetOngoing(bool ongoing) { _notification.Ongoing = ongoing; return this; }
			public Builder SetSmallIcon(int icon) => this;
			public Builder SetLargeIcon(Bitmap icon) => this;
			public Builder SetPriority(int pri) => this;
			public Builder SetProgress(int max, int progress, bool indeterminate) => this;
			public Builder SetShowWhen(bool show) => this;
			public Builder SetUsesChronometer(bool b) => this;
			public Builder SetWhen(long when) => this;
			public Builder SetStyle(Style style) { _style = style; return this; }
			public Builder AddAction(Action action) { _notification.Actions.Add((action.Title, action.Intent)); return this; }

			public Notification Build()
			{
				_style?.Apply(_notification);
				return _notification;
			}
		}
	}
}

namespace AndroidX.Core.View
{
	public static class GravityCompat
	{
		public const int Start = 0x800003;
	}

	public interface IOnApplyWindowInsetsListener
	{
		WindowInsetsCompat OnApplyWindowInsets(Android.Views.View v, WindowInsetsCompat insets);
	}

	public class WindowInsetsCompat : Java.Lang.Object
	{
		public WindowInsetsCompat(int left, int top, int right, int bottom)
		{
			SystemWindowInsetLeft = left;
			SystemWindowInsetTop = top;
			SystemWindowInsetRight = right;
			SystemWindowInsetBottom = bottom;
		}

		public int SystemWindowInsetLeft { get; }
		public int SystemWindowInsetTop { get; }
		public int SystemWindowInsetRight { get; }
		public int SystemWindowInsetBottom { get; }

		public WindowInsetsCompat ReplaceSystemWindowInsets(int left, int top, int right, int bottom) => new WindowInsetsCompat(left, top, right, bottom);
	}

	public static class ViewCompat
	{
		/// <summary>The screen has no system bars: the listener hears zero insets once, on the main looper.</summary>
		public static void SetOnApplyWindowInsetsListener(Android.Views.View v, IOnApplyWindowInsetsListener listener)
		{
			if (listener != null)
				Looper.MainLooper.Post(() => listener.OnApplyWindowInsets(v, new WindowInsetsCompat(0, 0, 0, 0)));
		}

		public static void SetBackgroundTintList(Android.Views.View view, ColorStateList tintList) => view.BackgroundTintList = tintList;
	}

	public static class MenuItemCompat
	{
		public static Android.Views.View GetActionView(IMenuItem item) => item.ActionView;
	}
}

namespace AndroidX.Core.Widget
{
	public class NestedScrollView : FrameLayout
	{
		public NestedScrollView(Context context) : base(context) { }
		public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>
		/// Jumps straight to the position, with no animated scroll as in AndroidX.
		/// </summary>
		public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
		public void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }
	}
}

namespace AndroidX.Core.Text
{
	public static class HtmlCompat
	{
		public const int FromHtmlModeLegacy = 0;
		public const int FromHtmlModeCompact = 63;

		/// <summary>The text without its tags.</summary>
		public static Java.Lang.ICharSequence FromHtml(string source, int flags)
		{
			var text = System.Text.RegularExpressions.Regex.Replace(source ?? string.Empty, "<br ?/?>", "\n");
			text = System.Text.RegularExpressions.Regex.Replace(text, "<[^>]+>", string.Empty);
			return new Java.Lang.String(System.Net.WebUtility.HtmlDecode(text));
		}
	}
}

namespace AndroidX.DrawerLayout.Widget
{
	/// <summary>Keeps whether its drawer is open; the drawer listeners hear opening and closing.</summary>
	public class DrawerLayout : ViewGroup
	{
		public const int LockModeUnlocked = 0;
		public const int LockModeLockedClosed = 1;
		private readonly List<IDrawerListener> _listeners = new List<IDrawerListener>();

		public DrawerLayout(Context context) : base(context) { }
		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public bool IsOpen { get; private set; }
		public int LockMode { get; private set; }

		public void AddDrawerListener(IDrawerListener listener) => _listeners.Add(listener);
		public void SetDrawerLockMode(int lockMode) => LockMode = lockMode;
		public bool IsDrawerOpen(int drawerGravity) => IsOpen;
		public void OpenDrawer(int gravity) => SetOpen(true);
		public void CloseDrawers() => SetOpen(false);

		private void SetOpen(bool open)
		{
			if (IsOpen == open)
				return;
			IsOpen = open;
			var drawer = GetChildAt(ChildCount - 1);
			foreach (var listener in _listeners.ToList())
			{
				if (open)
					listener.OnDrawerOpened(drawer);
				else
					listener.OnDrawerClosed(drawer);
			}
		}

		public interface IDrawerListener
		{
			void OnDrawerClosed(Android.Views.View drawerView);
			void OnDrawerOpened(Android.Views.View drawerView);
			void OnDrawerSlide(Android.Views.View drawerView, float slideOffset);
			void OnDrawerStateChanged(int newState);
		}
	}
}

namespace AndroidX.CoordinatorLayout.Widget
{
	public class CoordinatorLayout : ViewGroup
	{
		public CoordinatorLayout(Context context) : base(context) { }
		public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

			public Behavior Behavior { get; set; }
		}

		public abstract class Behavior : Java.Lang.Object
		{
			protected Behavior() { }
			protected Behavior(Context context, IAttributeSet attrs) { }

			public virtual bool LayoutDependsOn(CoordinatorLayout parent, Java.Lang.Object child, Android.Views.View dependency) => false;
			public virtual bool OnDependentViewChanged(CoordinatorLayout parent, Java.Lang.Object child, Android.Views.View dependency) => false;
			public virtual bool OnStartNestedScroll(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, Android.Views.View directTargetChild, Android.Views.View target, int axes, int type) => false;
			public virtual void OnNestedScroll(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, Android.Views.View target, int dxConsumed, int dyConsumed, int dxUnconsumed, int dyUnconsumed, int type, int[] consumed) { }
		}
	}
}

namespace AndroidX.CardView.Widget
{
	public class CardView : FrameLayout
	{
		public CardView(Context context) : base(context) { }
		public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
}

namespace AndroidX.Collection
{
	public class ArrayMap : Java.Util.AbstractMap
	{
	}
}

namespace Android.Annotation
{
	[AttributeUsage(AttributeTargets.All)]
	public sealed class TargetApiAttribute : Attribute
	{
		public int Value { get; set; }
	}
}
