// Stand-in for the Android host: AndroidX.AppCompat. An AppCompatActivity has a support action bar (title, up button)
// tied to its Toolbar; Toolbar and SearchView keep what is set on them and call their listeners when invoked
// (PerformNavigationClick, SetQuery).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.DrawerLayout.Widget;

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
	{
		private ActionBar _actionBar;

		public AppCompatActivity() { }
		public AppCompatActivity(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		public ActionBar SupportActionBar => _actionBar ?? (_actionBar = new ActionBar(null) { Title = Label });

		public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
		{
			_actionBar = new ActionBar(toolbar);
			if (toolbar != null && toolbar.Title == null)
				toolbar.Title = Label;
		}

		/// <summary>The Label of the [Activity] attribute, the action bar's first title.</summary>
		private string Label => ((ActivityAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute)))?.Label;

		/// <summary>Up: finishes when the activity names a parent activity.</summary>
		public virtual bool OnSupportNavigateUp()
		{
			var attribute = (ActivityAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute));
			if (attribute?.ParentActivity == null)
				return false;
			Finish();
			return true;
		}
	}

	public class ActionBar : Java.Lang.Object
	{
		private string _title;

		internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) { Toolbar = toolbar; }

		/// <summary>The toolbar standing as the action bar, if any.</summary>
		public AndroidX.AppCompat.Widget.Toolbar Toolbar { get; }

		public string Title
		{
			get => Toolbar != null ? Toolbar.Title : _title;
			set
			{
				_title = value;
				if (Toolbar != null)
					Toolbar.Title = value;
			}
		}

		public bool IsShowing { get; private set; } = true;
		public bool DisplayHomeAsUpEnabled { get; private set; }
		public bool DisplayShowTitleEnabled { get; private set; } = true;

		public void Show()
		{
			IsShowing = true;
			if (Toolbar != null)
				Toolbar.Visibility = ViewStates.Visible;
		}

		public void Hide()
		{
			IsShowing = false;
			if (Toolbar != null)
				Toolbar.Visibility = ViewStates.Gone;
		}

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;
		public void SetDisplayShowHomeEnabled(bool showHome) { }
		public void SetDisplayShowTitleEnabled(bool showTitle) => DisplayShowTitleEnabled = showTitle;
		public void SetHomeAsUpIndicator(int resId) { }
		public void SetHomeAsUpIndicator(Drawable indicator) { }
		public void SetBackgroundDrawable(Drawable d) { }
	}

	/// <summary>Ties the drawer to the toolbar's navigation button: a click opens or closes the drawer.</summary>
	public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.Widget.DrawerLayout.IDrawerListener
	{
		private readonly DrawerLayout.Widget.DrawerLayout _drawer;

		public ActionBarDrawerToggle(global::Android.App.Activity activity, DrawerLayout.Widget.DrawerLayout drawerLayout, AndroidX.AppCompat.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
		{
			_drawer = drawerLayout;
			toolbar?.SetNavigationOnClickListener(new ToggleClick(this));
		}

		public bool DrawerIndicatorEnabled { get; set; } = true;

		public void SyncState() { }

		private void Toggle()
		{
			if (_drawer.IsDrawerOpen((int)GravityFlags.Start))
				_drawer.CloseDrawers();
			else
				_drawer.OpenDrawer((int)GravityFlags.Start);
		}

		public virtual void OnDrawerClosed(View drawerView) { }
		public virtual void OnDrawerOpened(View drawerView) { }
		public virtual void OnDrawerSlide(View drawerView, float slideOffset) { }
		public virtual void OnDrawerStateChanged(int newState) { }

		private sealed class ToggleClick : Java.Lang.Object, View.IOnClickListener
		{
			private readonly ActionBarDrawerToggle _toggle;

			public ToggleClick(ActionBarDrawerToggle toggle) { _toggle = toggle; }

			public void OnClick(View v)
			{
				if (_toggle.DrawerIndicatorEnabled)
					_toggle.Toggle();
			}
		}
	}
}

namespace AndroidX.AppCompat.Widget
{
	public class Toolbar : ViewGroup
	{
		private View.IOnClickListener _navigationListener;

		public Toolbar(Context context) : base(context) { }
		public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public Toolbar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public string Title { get; set; }
		public string Subtitle { get; set; }

		public event EventHandler<NavigationClickEventArgs> NavigationClick;

		public void SetNavigationOnClickListener(View.IOnClickListener listener) => _navigationListener = listener;

		/// <summary>True when the navigation (up/drawer) button does something.</summary>
		public bool HasNavigationHandler => _navigationListener != null || NavigationClick != null;

		/// <summary>A tap on the navigation button.</summary>
		public void PerformNavigationClick()
		{
			_navigationListener?.OnClick(this);
			NavigationClick?.Invoke(this, new NavigationClickEventArgs(this));
		}

		public class NavigationClickEventArgs : EventArgs
		{
			public NavigationClickEventArgs(View view) { View = view; }
			public View View { get; }
		}
	}

	/// <summary>The AppCompat search box behaves as the framework one: SetQuery is typing into it.</summary>
	public class SearchView : Android.Widget.SearchView
	{
		public SearchView(Context context) : base(context) { }
		public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class AppCompatButton : Button
	{
		public AppCompatButton(Context context) : base(context) { }
		public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class AppCompatImageView : ImageView
	{
		public AppCompatImageView(Context context) : base(context) { }
		public AppCompatImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class AppCompatImageButton : ImageButton
	{
		public AppCompatImageButton(Context context) : base(context) { }
		public AppCompatImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class SwitchCompat : CompoundButton
	{
		public SwitchCompat(Context context) : base(context) { }
		public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
}

namespace AndroidX.AppCompat.App
{
	/// <summary>The AppCompat alert dialog: the same dialog as Android.App.AlertDialog.</summary>
	public class AlertDialog : global::Android.App.AlertDialog
	{
		protected AlertDialog(Context context) : base(context) { }

		public new class Builder : global::Android.App.AlertDialog.Builder
		{
			public Builder(Context context) : base(new AlertDialog(context)) { }

			public new AlertDialog Create() => (AlertDialog)base.Create();
			public new AlertDialog Show() => (AlertDialog)base.Show();
		}
	}
}

namespace AndroidX.AppCompat.Widget
{
	/// <summary>The AppCompat popup menu: the same menu as Android.Widget.PopupMenu, with its own listener interface.</summary>
	public class PopupMenu : global::Android.Widget.PopupMenu
	{
		public PopupMenu(Context context, View anchor) : base(context, anchor) { }

		public void SetOnMenuItemClickListener(IOnMenuItemClickListener listener) => base.SetOnMenuItemClickListener(new Forward(listener));

		public new interface IOnMenuItemClickListener
		{
			bool OnMenuItemClick(IMenuItem item);
		}

		private sealed class Forward : Java.Lang.Object, global::Android.Widget.PopupMenu.IOnMenuItemClickListener
		{
			private readonly IOnMenuItemClickListener _listener;

			public Forward(IOnMenuItemClickListener listener) { _listener = listener; }

			public bool OnMenuItemClick(IMenuItem item) => _listener.OnMenuItemClick(item);
		}
	}
}
