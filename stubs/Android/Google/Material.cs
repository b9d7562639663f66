// Stand-in for the Android host: Google.Android.Material (Xamarin.Google.Android.Material). Widgets keep what is set
// on them; a bottom sheet keeps its state and tells its callbacks; a snackbar shows as a toast and keeps its action;
// tabs and the navigation drawer raise their listeners when a tab or item is picked (Tab.Select, SelectItem).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.CoordinatorLayout.Widget;

namespace Google.Android.Material.AppBar
{
	public class AppBarLayout : LinearLayout
	{
		public AppBarLayout(Context context) : base(context) { }
		public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public new class Behavior : CoordinatorLayout.Behavior
		{
			public Behavior() { }
			public Behavior(Context context, IAttributeSet attrs) : base(context, attrs) { }

			public DragCallback Callback { get; private set; }

			public void SetDragCallback(DragCallback callback) => Callback = callback;

			public abstract class DragCallback : Java.Lang.Object
			{
				public abstract bool CanDrag(Java.Lang.Object appBarLayout);
			}
		}
	}
}

namespace Google.Android.Material.BottomSheet
{
	public class BottomSheetBehavior : CoordinatorLayout.Behavior
	{
		public const int StateExpanded = 3;
		public const int StateCollapsed = 4;
		public const int StateHidden = 5;
		private readonly List<BottomSheetCallback> _callbacks = new List<BottomSheetCallback>();
		private int _state = StateCollapsed;
		private View _sheet;

		public BottomSheetBehavior() { }
		public BottomSheetBehavior(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int PeekHeight { get; set; }

		public int State
		{
			get => _state;
			// Callbacks hear only the final state, at once. Material animates through
			// StateSettling and reports OnSlide on the way.
			set
			{
				if (_state == value)
					return;
				_state = value;
				foreach (var callback in _callbacks.ToList())
					callback.OnStateChanged(_sheet, value);
			}
		}

		/// <summary>The behaviour of a view in a CoordinatorLayout (made and kept on its layout params when missing).</summary>
		public static BottomSheetBehavior From(View view)
		{
			// Missing layout params or a missing behaviour are created here. Material throws when
			// the view is not a child of a CoordinatorLayout or has no BottomSheetBehavior.
			if (!(view.LayoutParameters is CoordinatorLayout.LayoutParams lp))
				view.LayoutParameters = lp = new CoordinatorLayout.LayoutParams(view.LayoutParameters ?? new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
			if (!(lp.Behavior is BottomSheetBehavior behavior))
				lp.Behavior = behavior = new BottomSheetBehavior();
			behavior._sheet = view;
			return behavior;
		}

		public void AddBottomSheetCallback(BottomSheetCallback callback) => _callbacks.Add(callback);
		public void RemoveBottomSheetCallback(BottomSheetCallback callback) => _callbacks.Remove(callback);

		public void SetBottomSheetCallback(BottomSheetCallback callback)
		{
			_callbacks.Clear();
			if (callback != null)
				_callbacks.Add(callback);
		}

		public abstract class BottomSheetCallback : Java.Lang.Object
		{
			protected BottomSheetCallback() { }
			protected BottomSheetCallback(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

			public abstract void OnSlide(View bottomSheet, float slideOffset);
			public abstract void OnStateChanged(View bottomSheet, int newState);
		}
	}

	public class BottomSheetDialog : global::Android.App.Dialog
	{
		public BottomSheetDialog(Context context) : base(context) { }
	}
}

namespace Google.Android.Material.FloatingActionButton
{
	public class FloatingActionButton : ImageButton
	{
		public FloatingActionButton(Context context) : base(context) { }
		public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public void Show() => Visibility = ViewStates.Visible;
		public void Hide() => Visibility = ViewStates.Gone;

		public void Hide(OnVisibilityChangedListener listener)
		{
			Hide();
			listener?.OnHidden(this);
		}

		public abstract class OnVisibilityChangedListener : Java.Lang.Object
		{
			public virtual void OnShown(FloatingActionButton fab) { }
			public virtual void OnHidden(FloatingActionButton fab) { }
		}
	}
}

namespace Google.Android.Material.Button
{
	public class MaterialButton : global::Android.Widget.Button
	{
		public MaterialButton(Context context) : base(context) { }
		public MaterialButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
}

namespace Google.Android.Material.Navigation
{
	/// <summary>The drawer's menu (app:menu of the layout); SelectItem is a tap on one of its items.</summary>
	public class NavigationView : FrameLayout
	{
		private IOnNavigationItemSelectedListener _listener;

		public NavigationView(Context context) : base(context) { Menu = new Menu(context); }
		public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs) { Menu = new Menu(context); }

		public IMenu Menu { get; }
		public ColorStateList ItemIconTintList { get; set; }

		public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener) => _listener = listener;

		public bool SelectItem(int itemId)
		{
			var item = Menu.FindItem(itemId);
			if (item == null || !item.IsEnabled)
				return false;
			return _listener?.OnNavigationItemSelected(item) == true;
		}

		public interface IOnNavigationItemSelectedListener
		{
			bool OnNavigationItemSelected(IMenuItem menuItem);
		}
	}
}

namespace Google.Android.Material.Snackbar
{
	/// <summary>Shown as a toast; the last shown snackbar is Snackbar.Current, and PerformAction taps its action.</summary>
	public class Snackbar : Java.Lang.Object
	{
		public const int LengthShort = -1;
		private Action<View> _action;

		private Snackbar(View view, string text, int duration) { View = view; Text = text; Duration = duration; }

		public static Snackbar Current { get; private set; }
		public View View { get; }
		public string Text { get; }
		public int Duration { get; }
		public string ActionText { get; private set; }

		public static Snackbar Make(View view, string text, int duration) => new Snackbar(view, text, duration);

		public Snackbar SetAction(string text, Action<View> clickHandler)
		{
			ActionText = text;
			_action = clickHandler;
			return this;
		}

		public void Show()
		{
			Current = this;
			// Duration is ignored and the toast always shows long, whereas Material shows the
			// snackbar for the given length.
			Toast.MakeText(View.Context, Text, ToastLength.Long).Show();
		}

		public void Dismiss()
		{
			if (Current == this)
				Current = null;
		}

		public void PerformAction()
		{
			Dismiss();
			_action?.Invoke(View);
		}
	}
}

namespace Google.Android.Material.Tabs
{
	public class TabLayout : FrameLayout
	{
		private readonly List<Tab> _tabs = new List<Tab>();
		private readonly List<IOnTabSelectedListener> _listeners = new List<IOnTabSelectedListener>();

		public TabLayout(Context context) : base(context) { }
		public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public IReadOnlyList<Tab> Tabs => _tabs;

		public Tab NewTab() => new Tab(this);
		public Tab GetTabAt(int index) => index >= 0 && index < _tabs.Count ? _tabs[index] : null;
		public void AddTab(Tab tab) => AddTab(tab, _tabs.Count, _tabs.Count == 0);

		public void AddTab(Tab tab, int position, bool setSelected)
		{
			_tabs.Insert(Math.Min(position, _tabs.Count), tab);
			if (setSelected)
				tab.Select();
		}

		public void RemoveAllTabs() => _tabs.Clear();
		public void AddOnTabSelectedListener(IOnTabSelectedListener listener) => _listeners.Add(listener);

		internal void SelectTab(Tab tab)
		{
			var old = _tabs.FirstOrDefault(t => t.IsSelected);
			if (old == tab)
			{
				foreach (var listener in _listeners.ToList())
					listener.OnTabReselected(tab);
				return;
			}
			if (old != null)
			{
				old.IsSelected = false;
				foreach (var listener in _listeners.ToList())
					listener.OnTabUnselected(old);
			}
			tab.IsSelected = true;
			foreach (var listener in _listeners.ToList())
				listener.OnTabSelected(tab);
		}

		public class Tab : Java.Lang.Object
		{
			private readonly TabLayout _parent;

			internal Tab(TabLayout parent) { _parent = parent; }

			public string Text { get; private set; }
			public bool IsSelected { get; internal set; }
			public int Position => _parent._tabs.IndexOf(this);

			public Tab SetText(string text) { Text = text; return this; }

			/// <summary>A tap on the tab.</summary>
			public void Select() => _parent.SelectTab(this);
		}

		public interface IOnTabSelectedListener
		{
			void OnTabReselected(Tab tab);
			void OnTabSelected(Tab tab);
			void OnTabUnselected(Tab tab);
		}

		public class TabLayoutOnPageChangeListener : Java.Lang.Object, AndroidX.ViewPager.Widget.ViewPager.IOnPageChangeListener
		{
			private readonly TabLayout _tabLayout;

			public TabLayoutOnPageChangeListener(TabLayout tabLayout) { _tabLayout = tabLayout; }

			public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) { }
			public void OnPageScrollStateChanged(int state) { }

			public void OnPageSelected(int position)
			{
				var tab = _tabLayout.GetTabAt(position);
				if (tab != null && !tab.IsSelected)
					tab.Select();
			}
		}

		public class ViewPagerOnTabSelectedListener : Java.Lang.Object, IOnTabSelectedListener
		{
			private readonly AndroidX.ViewPager.Widget.ViewPager _viewPager;

			public ViewPagerOnTabSelectedListener(AndroidX.ViewPager.Widget.ViewPager viewPager) { _viewPager = viewPager; }

			public void OnTabReselected(Tab tab) { }
			public void OnTabSelected(Tab tab) => _viewPager.SetCurrentItem(tab.Position, true);
			public void OnTabUnselected(Tab tab) { }
		}
	}
}

namespace Google.Android.Material.TextField
{
	public class TextInputEditText : EditText
	{
		public TextInputEditText(Context context) : base(context) { }
		public TextInputEditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class TextInputLayout : LinearLayout
	{
		public TextInputLayout(Context context) : base(context) { }
		public TextInputLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public string Hint { get; set; }
		public bool HintAnimationEnabled { get; set; }
		public bool CounterEnabled { get; set; }
		public int CounterMaxLength { get; set; }
	}
}
