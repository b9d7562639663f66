// Stand-in for the Android host: AndroidX.RecyclerView, ViewPager, ViewPager2 and SwipeRefreshLayout. A RecyclerView
// asks its adapter for the item count, then OnCreateViewHolder and OnBindViewHolder for each row, and keeps the rows
// as its children (all rows are "visible"); pagers show the current page; PerformScroll / PerformRefresh /
// SetCurrentItem are what a user's gesture does.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.Fragment.App;

namespace AndroidX.RecyclerView.Widget
{
	public class RecyclerView : ViewGroup
	{
		public const int Horizontal = 0;
		public const int Vertical = 1;
		private Adapter _adapter;
		private LayoutManager _layoutManager;
		private ItemAnimator _itemAnimator = new SimpleItemAnimator();
		private readonly List<ViewHolder> _holders = new List<ViewHolder>();
		private readonly List<OnScrollListener> _scrollListeners = new List<OnScrollListener>();
		private readonly List<ItemDecoration> _decorations = new List<ItemDecoration>();
		private readonly RecycledViewPool _pool = new RecycledViewPool();

		public RecyclerView(Context context) : base(context) { }
		public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public bool HasFixedSize { get; set; }
		public IReadOnlyList<ViewHolder> ViewHolders => _holders;

		public void SetAdapter(Adapter adapter)
		{
			_adapter?.Detach(this);
			_adapter = adapter;
			_adapter?.Attach(this);
			Refresh();
		}

		public Adapter GetAdapter() => _adapter;
		public void SetLayoutManager(LayoutManager layout) { _layoutManager = layout; if (layout != null) layout.RecyclerView = this; }
		public void AddItemDecoration(ItemDecoration decor) => _decorations.Add(decor);
		public void AddOnScrollListener(OnScrollListener listener) => _scrollListeners.Add(listener);
		public void ClearOnScrollListeners() => _scrollListeners.Clear();
		public void SetOnFlingListener(OnFlingListener listener) { }
		public ItemAnimator GetItemAnimator() => _itemAnimator;
		public RecycledViewPool GetRecycledViewPool() => _pool;

		public int GetChildAdapterPosition(View child) => _holders.FindIndex(h => h.ItemView == child);
		public ViewHolder FindViewHolderForAdapterPosition(int position) => position >= 0 && position < _holders.Count ? _holders[position] : null;

		/// <summary>A user's scroll: the scroll listeners hear it.</summary>
		public void PerformScroll(int dx, int dy)
		{
			foreach (var listener in _scrollListeners.ToList())
				listener.OnScrolled(this, dx, dy);
		}

		/// <summary>A tap on row n as a finger gives it: to the item view if the app listens to it, else to the first shown view
		/// in the row that the app listens to.</summary>
		public bool PerformRowClick(int position)
		{
			var item = FindViewHolderForAdapterPosition(position)?.ItemView;
			return (item?.Descendants().FirstOrDefault(v => v.IsShown && v.HasClickHandlers) ?? item)?.PerformClick() == true;
		}

		/// <summary>Asks the adapter for every row again.</summary>
		internal void Refresh()
		{
			foreach (var holder in _holders)
				_adapter?.OnViewRecycled(holder);
			RemoveAllViews();
			_holders.Clear();
			if (_adapter == null)
				return;
			var count = _adapter.ItemCount;
			for (var position = 0; position < count; position++)
			{
				var viewType = _adapter.GetItemViewType(position);
				var holder = _adapter.OnCreateViewHolder(this, viewType);
				holder.ItemViewType = viewType;
				holder.Owner = this;
				_holders.Add(holder);
				if (holder.ItemView.Parent is ViewGroup parent)
					parent.RemoveView(holder.ItemView);
				AddView(holder.ItemView);
				_adapter.OnBindViewHolder(holder, position);
			}
		}

		internal void Rebind(int position)
		{
			if (_adapter == null || position < 0 || position >= _holders.Count || _holders.Count != _adapter.ItemCount)
			{
				Refresh();
				return;
			}
			_adapter.OnBindViewHolder(_holders[position], position);
		}

		public abstract class Adapter : Java.Lang.Object
		{
			private readonly List<RecyclerView> _views = new List<RecyclerView>();

			protected Adapter() { }
			protected Adapter(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

			public abstract int ItemCount { get; }

			public abstract void OnBindViewHolder(ViewHolder holder, int position);
			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
			public virtual int GetItemViewType(int position) => 0;
			public virtual long GetItemId(int position) => -1;
			public virtual void OnViewRecycled(ViewHolder holder) { }

			internal void Attach(RecyclerView view)
			{
				_views.Add(view);
			}

			internal void Detach(RecyclerView view)
			{
				_views.Remove(view);
			}

			public void NotifyDataSetChanged() => Each(v => v.Refresh());
			public void NotifyItemChanged(int position) => Each(v => v.Rebind(position));
			public void NotifyItemInserted(int position) => Each(v => v.Refresh());
			public void NotifyItemRangeInserted(int positionStart, int itemCount) => Each(v => v.Refresh());
			public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Each(v => v.Refresh());

			private void Each(Action<RecyclerView> action)
			{
				foreach (var view in _views.ToList())
					action(view);
			}
		}

		public abstract class ViewHolder : Java.Lang.Object
		{
			protected ViewHolder(View itemView)
			{
				ItemView = itemView ?? throw new ArgumentException("itemView may not be null");
			}

			protected ViewHolder(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

			public View ItemView { get; }
			internal RecyclerView Owner { get; set; }
			public int ItemViewType { get; internal set; }
			public int AdapterPosition => Owner?.ViewHolders.ToList().IndexOf(this) ?? -1;
		}

		public abstract class LayoutManager : Java.Lang.Object
		{
			internal RecyclerView RecyclerView { get; set; }
		}

		public class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
		}

		public class State : Java.Lang.Object
		{
		}

		public abstract class ItemDecoration : Java.Lang.Object
		{
			protected ItemDecoration() { }
			protected ItemDecoration(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

			public virtual void OnDraw(Canvas c, RecyclerView parent, State state) { }
			public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) => outRect.SetEmpty();
		}

		public abstract class OnScrollListener : Java.Lang.Object
		{
			protected OnScrollListener() { }
			protected OnScrollListener(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

			public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
		}

		public abstract class OnFlingListener : Java.Lang.Object
		{
			public abstract bool OnFling(int velocityX, int velocityY);
		}

		public class ItemAnimator : Java.Lang.Object
		{
		}

		public class RecycledViewPool : Java.Lang.Object
		{
			public void Clear() { }
		}
	}

	public class SimpleItemAnimator : RecyclerView.ItemAnimator
	{
		public bool SupportsChangeAnimations { get; set; } = true;
	}

	public class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public const int Horizontal = 0;
		public const int Vertical = 1;

		public LinearLayoutManager(Context context) { }
		public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { Orientation = orientation; }

		public int Orientation { get; set; } = Vertical;
	}

	public class GridLayoutManager : LinearLayoutManager
	{
		public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }

		public int SpanCount { get; set; }
	}

	public class DividerItemDecoration : RecyclerView.ItemDecoration
	{
		public const int Horizontal = 0;
		public const int Vertical = 1;

		public DividerItemDecoration(Context context, int orientation) { }
		protected DividerItemDecoration(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		public Drawable Drawable { get; set; }
	}
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
	public class SwipeRefreshLayout : ViewGroup
	{
		private IOnRefreshListener _listener;

		public SwipeRefreshLayout(Context context) : base(context) { }
		public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public bool Refreshing { get; set; }

		public void SetOnRefreshListener(IOnRefreshListener listener) => _listener = listener;

		/// <summary>A user's pull to refresh.</summary>
		public void PerformRefresh()
		{
			if (!Enabled)
				return;
			Refreshing = true;
			_listener?.OnRefresh();
		}

		public interface IOnRefreshListener
		{
			void OnRefresh();
		}
	}
}

namespace AndroidX.ViewPager.Widget
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		public const int PositionUnchanged = -1;
		public const int PositionNone = -2;
		internal event Action Changed;

		public abstract int Count { get; }
		public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
		public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
		public void NotifyDataSetChanged() => Changed?.Invoke();

		internal virtual AndroidX.Fragment.App.Fragment PageFragment(int position) => null;
	}

	/// <summary>Shows the current page's fragment in the pager (a fragment transaction of the adapter's manager).</summary>
	public class ViewPager : ViewGroup
	{
		private PagerAdapter _adapter;
		private AndroidX.Fragment.App.Fragment _shown;
		private readonly List<IOnPageChangeListener> _listeners = new List<IOnPageChangeListener>();

		public ViewPager(Context context) : base(context) { }
		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int CurrentItem { get; private set; }
		public int OffscreenPageLimit { get; set; }

		public PagerAdapter Adapter
		{
			get => _adapter;
			set
			{
				if (_adapter != null)
					_adapter.Changed -= ShowPage;
				_adapter = value;
				if (_adapter != null)
					_adapter.Changed += ShowPage;
				CurrentItem = 0;
				ShowPage();
			}
		}

		public void AddOnPageChangeListener(IOnPageChangeListener listener) => _listeners.Add(listener);
		public void SetCurrentItem(int item, bool smoothScroll) => SetCurrentItemCore(item);

		private void SetCurrentItemCore(int item)
		{
			if (_adapter == null || item < 0 || item >= _adapter.Count || item == CurrentItem && _shown != null)
				return;
			CurrentItem = item;
			ShowPage();
			foreach (var listener in _listeners.ToList())
				listener.OnPageSelected(item);
		}

		private void ShowPage()
		{
			if (_adapter == null || _adapter.Count == 0)
				return;
			var manager = (_adapter as FragmentPagerAdapter)?.Manager ?? (_adapter as FragmentStatePagerAdapter)?.Manager;
			var fragment = _adapter.PageFragment(Math.Min(CurrentItem, _adapter.Count - 1));
			if (manager == null || fragment == null || fragment == _shown)
				return;
			if (Id == -1)
				Id = GenerateViewId();
			_shown = fragment;
			manager.BeginTransaction().Replace(Id, fragment).Commit();
		}

		public interface IOnPageChangeListener
		{
			void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
			void OnPageScrollStateChanged(int state);
			void OnPageSelected(int position);
		}
	}
}

namespace AndroidX.ViewPager2.Widget
{
	/// <summary>Shows the row of its adapter at CurrentItem.</summary>
	public class ViewPager2 : ViewGroup
	{
		private AndroidX.RecyclerView.Widget.RecyclerView.Adapter _adapter;
		private readonly List<OnPageChangeCallback> _callbacks = new List<OnPageChangeCallback>();

		public ViewPager2(Context context) : base(context) { }
		public ViewPager2(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int CurrentItem { get; private set; }
		public int OffscreenPageLimit { get; set; }
		public bool UserInputEnabled { get; set; } = true;

		public AndroidX.RecyclerView.Widget.RecyclerView.Adapter Adapter
		{
			get => _adapter;
			set
			{
				_adapter = value;
				CurrentItem = 0;
				ShowPage();
			}
		}

		public void RegisterOnPageChangeCallback(OnPageChangeCallback callback) => _callbacks.Add(callback);
		public void UnregisterOnPageChangeCallback(OnPageChangeCallback callback) => _callbacks.Remove(callback);

		public void SetCurrentItem(int item, bool smoothScroll)
		{
			if (_adapter == null || item < 0 || item >= _adapter.ItemCount)
				return;
			var changed = item != CurrentItem;
			CurrentItem = item;
			ShowPage();
			if (changed)
				foreach (var callback in _callbacks.ToList())
					callback.OnPageSelected(item);
		}

		private void ShowPage()
		{
			RemoveAllViews();
			if (_adapter == null || _adapter.ItemCount == 0)
				return;
			var viewType = _adapter.GetItemViewType(CurrentItem);
			var holder = _adapter.OnCreateViewHolder(this, viewType);
			AddView(holder.ItemView);
			_adapter.OnBindViewHolder(holder, CurrentItem);
		}

		public abstract class OnPageChangeCallback : Java.Lang.Object
		{
			public virtual void OnPageSelected(int position) { }
		}
	}
}

namespace AndroidX.ViewPager2.Adapter
{
	/// <summary>Each page is a container in which the page's fragment is added.</summary>
	public abstract class FragmentStateAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
	{
		private readonly FragmentManager _manager;
		private AndroidX.Fragment.App.Fragment _shown;

		/// <summary>As on Android, the pages' fragments go when the host fragment's view goes.</summary>
		protected FragmentStateAdapter(AndroidX.Fragment.App.Fragment fragment)
		{
			_manager = fragment.ChildFragmentManager;
			fragment.ViewDestroyed += RemoveShownPage;
		}
		protected FragmentStateAdapter(FragmentActivity activity) { _manager = activity.SupportFragmentManager; }

		public abstract AndroidX.Fragment.App.Fragment CreateFragment(int position);

		public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
			=> new PageHolder(new Android.Widget.FrameLayout(parent.Context) { Id = View.GenerateViewId() });

		public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
		{
			var fragment = CreateFragment(position);
			var transaction = _manager.BeginTransaction();
			if (_shown != null)
				transaction.Remove(_shown);
			_shown = fragment;
			transaction.Add(holder.ItemView.Id, fragment, "f" + position).CommitNow();
		}

		private void RemoveShownPage()
		{
			if (_shown == null)
				return;
			_manager.BeginTransaction().Remove(_shown).CommitNow();
			_shown = null;
		}

		private sealed class PageHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
		{
			public PageHolder(View itemView) : base(itemView) { }
		}
	}
}
