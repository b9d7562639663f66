// Stand-in for the Android host: Android.Views. A View keeps what is set on it and raises its events when invoked
// (PerformClick); a ViewGroup keeps its children; LayoutInflater builds views from the app's res/layout XML files and
// MenuInflater menus from res/menu; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	public interface IViewParent
	{
		IViewParent Parent { get; }
		void RequestLayout();
	}

	public class View : Java.Lang.Object
	{
		private ViewStates _visibility = ViewStates.Visible;
		private IOnClickListener _clickListener;
		private IOnFocusChangeListener _focusListener;
		private ViewTreeObserver _observer;
		private ViewPropertyAnimator _animator;

		public View(Context context) { Context = context; }
		public View(Context context, IAttributeSet attrs) : this(context) { }
		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
		protected View(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { Context = AndroidHost.CurrentActivity; }

		public Context Context { get; }
		public virtual int Id { get; set; } = -1;
		public IViewParent Parent { get; internal set; }
		public Java.Lang.Object Tag { get; set; }
		public Resources Resources => Context?.Resources ?? Resources.System;
		public virtual ViewStates Visibility { get => _visibility; set => _visibility = value; }
		public virtual bool Enabled { get; set; } = true;
		public bool Clickable { get; set; }
		public bool Focusable { get; set; } = true;
		public bool FocusableInTouchMode { get; set; }
		public bool Selected { get; set; }
		public bool IsFocused { get; private set; }
		public bool HasFocus => IsFocused;
		public bool IsShown => Visibility == ViewStates.Visible && (Parent == null || (Parent as View)?.IsShown != false);
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public Drawable Background { get; set; }
		public ColorStateList BackgroundTintList { get; set; }
		public Color BackgroundColor { get; private set; }
		public int BackgroundResource { get; private set; }
		public float Rotation { get; set; }
		public float ScaleX { get; set; } = 1;
		public float ScaleY { get; set; } = 1;
		public float TranslationY { get; set; }
		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public int Width => Right - Left;
		public int Height => Bottom - Top;
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }
		public int MinimumHeight { get; private set; }
		public int MinimumWidth { get; private set; }
		public int ScrollX { get; private set; }
		public int ScrollY { get; private set; }
		public Android.Views.Animations.Animation Animation { get; private set; }
		public IBinder WindowToken { get; } = new Binder();
		public View RootView => Parent is View parent ? parent.RootView : this;
		public ViewTreeObserver ViewTreeObserver => _observer ?? (_observer = new ViewTreeObserver());

		public event EventHandler Click;

		public void SetOnClickListener(IOnClickListener l)
		{
			_clickListener = l;
			Clickable = true;
		}

		public void SetOnFocusChangeListener(IOnFocusChangeListener l) => _focusListener = l;

		/// <summary>A tap: raises Click and the click listener, if the view is enabled.</summary>
		public virtual bool PerformClick()
		{
			if (!Enabled)
				return false;
			OnPerformClick();
			var handled = Click != null || _clickListener != null;
			Click?.Invoke(this, EventArgs.Empty);
			_clickListener?.OnClick(this);
			return handled;
		}

		/// <summary>True when the app listens to taps on this view.</summary>
		internal bool HasClickHandlers => Click != null || _clickListener != null;

		/// <summary>What a tap changes before the listeners run (a checkbox toggles).</summary>
		internal virtual void OnPerformClick() { }

		private static int _nextGeneratedId = 1;

		/// <summary>An id for views made in code (below the app's resource ids).</summary>
		public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref _nextGeneratedId);

		public View FindViewById(int id) => Find(id);

		public T FindViewById<T>(int id) where T : View => (T)Find(id);

		internal virtual View Find(int id) => id != -1 && Id == id ? this : null;

		/// <summary>This view and every view below it.</summary>
		public virtual IEnumerable<View> Descendants()
		{
			yield return this;
		}

		public bool RequestFocus()
		{
			if (!Focusable)
				return false;
			foreach (var other in RootView.Descendants())
			{
				if (other != this && other.IsFocused)
					other.SetFocused(false);
			}
			SetFocused(true);
			return true;
		}

		public void ClearFocus() => SetFocused(false);

		private void SetFocused(bool focused)
		{
			if (IsFocused == focused)
				return;
			IsFocused = focused;
			_focusListener?.OnFocusChange(this, focused);
		}

		public void SetBackgroundColor(Color color) => BackgroundColor = color;
		public void SetBackgroundResource(int resid) => BackgroundResource = resid;
		public void SetBackgroundDrawable(Drawable background) => Background = background;

		public void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left;
			PaddingTop = top;
			PaddingRight = right;
			PaddingBottom = bottom;
		}

		public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;
		public void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;
		public void SetVisibility(ViewStates visibility) => Visibility = visibility;
		public float GetY() => Top + TranslationY;
		public void ScrollTo(int x, int y) { ScrollX = x; ScrollY = y; }

		public void Measure(int widthMeasureSpec, int heightMeasureSpec)
		{
			MeasuredWidth = widthMeasureSpec & 0x3fffffff;
			MeasuredHeight = heightMeasureSpec & 0x3fffffff;
		}

		public void Layout(int l, int t, int r, int b)
		{
			Left = l;
			Top = t;
			Right = r;
			Bottom = b;
		}

		public virtual void Draw(Canvas canvas) { }
		public void Invalidate() { }
		public void RequestLayout() { }

		public bool Post(Action action)
		{
			Looper.MainLooper.Post(action);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			Looper.MainLooper.Post(action, delayMillis);
			return true;
		}

		public void StartAnimation(Android.Views.Animations.Animation animation)
		{
			Animation = animation;
			animation?.Run();
		}

		public ViewPropertyAnimator Animate() => _animator ?? (_animator = new ViewPropertyAnimator(this));

		/// <summary>Called once the inflater has added the children given in the layout file.</summary>
		protected virtual void OnFinishInflate() { }

		internal void FinishInflate() => OnFinishInflate();

		public override string ToString() => $"{GetType().Name}({(Id == -1 ? "no id" : ResourceTable.GetName(Id) ?? Id.ToString())})";

		public interface IOnClickListener
		{
			void OnClick(View v);
		}

		public interface IOnFocusChangeListener
		{
			void OnFocusChange(View v, bool hasFocus);
		}
	}

	public class ViewGroup : View, IViewParent
	{
		private readonly List<View> _children = new List<View>();

		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected ViewGroup(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		IViewParent IViewParent.Parent => Parent;

		public int ChildCount => _children.Count;
		public IReadOnlyList<View> Children => _children;

		public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

		public virtual void AddView(View child) => AddView(child, -1);
		public void AddView(View child, LayoutParams @params) { child.LayoutParameters = @params; AddView(child, -1); }

		public virtual void AddView(View child, int index)
		{
			if (child.Parent != null)
				throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			child.Parent = this;
			if (index < 0 || index > _children.Count)
				_children.Add(child);
			else
				_children.Insert(index, child);
		}

		public virtual void RemoveView(View view)
		{
			if (_children.Remove(view))
				view.Parent = null;
		}

		public virtual void RemoveAllViews()
		{
			foreach (var child in _children)
				child.Parent = null;
			_children.Clear();
		}

		internal override View Find(int id)
		{
			if (id != -1 && Id == id)
				return this;
			foreach (var child in _children.ToList())
			{
				var found = child.Find(id);
				if (found != null)
					return found;
			}
			return null;
		}

		public override IEnumerable<View> Descendants()
		{
			yield return this;
			foreach (var child in _children.ToList())
				foreach (var view in child.Descendants())
					yield return view;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public LayoutParams(LayoutParams source) { Width = source.Width; Height = source.Height; }

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height) { }
			public MarginLayoutParams(LayoutParams source) : base(source) { }

			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}
	}

	public class InflateException : Exception
	{
		public InflateException(string message) : base(message) { }
		public InflateException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>Builds views from res/layout XML files: the element name is the widget class (short names are looked up
	/// in Android.Widget/Android.Views, dotted names by their lower-cased full name), android:id="@+id/name" gives the id,
	/// children nest; &lt;include&gt;, &lt;merge&gt; and &lt;fragment&gt; are understood.</summary>
	public class LayoutInflater : Java.Lang.Object
	{
		internal const string AndroidNs = "http://schemas.android.com/apk/res/android";
		internal const string AppNs = "http://schemas.android.com/apk/res-auto";
		private static Dictionary<string, Type> _viewTypes;
		private static Dictionary<string, Type> _viewTypesByShortName;

		public LayoutInflater(Context context) { Context = context; }

		public Context Context { get; }

		/// <summary>Where &lt;fragment&gt; elements are added (the activity's or the parent fragment's manager).</summary>
		internal AndroidX.Fragment.App.FragmentManager FragmentManager { get; set; }

		public static LayoutInflater From(Context context) => context is AndroidX.Fragment.App.FragmentActivity activity ? activity.LayoutInflaterWithFragments : new LayoutInflater(context);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var element = Load(resource);
			if (element.Name.LocalName == "merge")
			{
				if (root == null || !attachToRoot)
					throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				foreach (var child in element.Elements())
					AddChild(root, child);
				return root;
			}
			var view = Build(element);
			if (root != null)
				view.LayoutParameters = LayoutParamsFor(root, element);
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		private static readonly Dictionary<int, XElement> _layouts = new Dictionary<int, XElement>();

		private static XElement Load(int resource)
		{
			lock (_layouts)
			{
				if (_layouts.TryGetValue(resource, out var cached))
					return cached;
				var file = ResourceTable.FindFile(resource);
				if (file == null)
					throw new InflateException($"Binary XML file: no layout file for resource 0x{resource:x8} ({ResourceTable.GetName(resource) ?? "unknown"})");
				return _layouts[resource] = XDocument.Load(file).Root;
			}
		}

		private void AddChild(ViewGroup parent, XElement element)
		{
			if (element.Name.LocalName == "requestFocus")
			{
				parent.RequestFocus();
				return;
			}
			if (element.Name.LocalName == "merge")
			{
				foreach (var child in element.Elements())
					AddChild(parent, child);
				return;
			}
			var view = Build(element);
			view.LayoutParameters = LayoutParamsFor(parent, element);
			parent.AddView(view);
		}

		/// <summary>The layout parameters of the parent's own kind, with the width and height the layout gives, as a
		/// parent makes them for each child it inflates.</summary>
		private static ViewGroup.LayoutParams LayoutParamsFor(ViewGroup parent, XElement element)
		{
			int Size(string name)
			{
				var value = (string)element.Attribute(XName.Get(name, AndroidNs));
				return value == "match_parent" || value == "fill_parent" ? ViewGroup.LayoutParams.MatchParent : value == "wrap_content" ? ViewGroup.LayoutParams.WrapContent : 0;
			}
			var kind = parent.GetType();
			while (kind.GetNestedType("LayoutParams") == null)
				kind = kind.BaseType;
			var type = kind.GetNestedType("LayoutParams");
			return (ViewGroup.LayoutParams)Activator.CreateInstance(type, Size("layout_width"), Size("layout_height"));
		}

		private View Build(XElement element)
		{
			var name = element.Name.LocalName;
			if (name == "include")
			{
				var included = Inflate(ResourceTable.ParseReference((string)element.Attribute("layout")), null, false);
				ApplyAttributes(included, element);
				return included;
			}
			if (name == "view")
				name = (string)element.Attribute("class") ?? name;
			var fragmentClass = (string)element.Attribute(XName.Get("name", AndroidNs)) ?? (string)element.Attribute("class");
			if (name == "fragment" || name.EndsWith("FragmentContainerView"))
			{
				var container = new Android.Widget.FrameLayout(Context);
				ApplyAttributes(container, element);
				if (fragmentClass != null && FragmentManager != null)
					FragmentManager.AddFromLayout(fragmentClass, container, (string)element.Attribute(XName.Get("tag", AndroidNs)));
				return container;
			}
			var attributes = new XmlAttributeSet(element);
			var view = Create(ResolveViewType(name, element.HasElements), attributes);
			ApplyAttributes(view, element);
			if (view is ViewGroup group)
			{
				foreach (var child in element.Elements())
					AddChild(group, child);
			}
			view.FinishInflate();
			return view;
		}

		private View Create(Type type, IAttributeSet attributes)
		{
			var withAttributes = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
			if (withAttributes != null)
				return (View)Invoke(withAttributes, Context, attributes);
			var plain = type.GetConstructor(new[] { typeof(Context) });
			if (plain == null)
				throw new InflateException($"Binary XML file: {type.FullName} has no (Context) or (Context, IAttributeSet) constructor");
			return (View)Invoke(plain, Context);
		}

		private static object Invoke(System.Reflection.ConstructorInfo constructor, params object[] args)
		{
			try
			{
				return constructor.Invoke(args);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		private void ApplyAttributes(View view, XElement element)
		{
			string Get(string attribute, string ns = AndroidNs) => (string)element.Attribute(XName.Get(attribute, ns));
			var id = Get("id");
			if (id != null)
				view.Id = ResourceTable.ParseReference(id) is int value && value != 0 ? value : view.Id;
			switch (Get("visibility"))
			{
				case "gone": view.Visibility = ViewStates.Gone; break;
				case "invisible": view.Visibility = ViewStates.Invisible; break;
				case "visible": view.Visibility = ViewStates.Visible; break;
			}
			if (Get("enabled") == "false")
				view.Enabled = false;
			if (Get("clickable") == "true")
				view.Clickable = true;
			var background = Get("background");
			if (background != null && ResourceTable.GetTypeName(ResourceTable.ParseReference(background)) == "drawable")
			{
				var drawable = ResourceTable.ParseReference(background);
				var file = ResourceTable.FindFile(drawable);
				view.Background = file != null && file.EndsWith(".xml") && XDocument.Load(file).Root.Name.LocalName == "shape"
					? new GradientDrawable { ResourceId = drawable }
					: new Drawable { ResourceId = drawable };
			}
			var tag = Get("tag");
			if (tag != null)
				view.Tag = new Java.Lang.String(ResourceTable.ResolveText(tag));
			if (view is Android.Widget.TextView text)
			{
				var value = Get("text");
				if (value != null)
					text.Text = ResourceTable.ResolveText(value);
				var hint = Get("hint");
				if (hint != null)
					text.Hint = ResourceTable.ResolveText(hint);
			}
			if (view is Android.Widget.CompoundButton compound && Get("checked") == "true")
				compound.Checked = true;
			if (view is Android.Widget.LinearLayout linear && Get("orientation") == "vertical")
				linear.Orientation = Android.Widget.Orientation.Vertical;
			if (view is AndroidX.AppCompat.Widget.Toolbar toolbar)
			{
				var title = Get("title", AppNs) ?? Get("title");
				if (title != null)
					toolbar.Title = ResourceTable.ResolveText(title);
			}
			if (view is Google.Android.Material.Navigation.NavigationView navigation)
			{
				var menu = Get("menu", AppNs);
				if (menu != null)
					new MenuInflater(Context).Inflate(ResourceTable.ParseReference(menu), navigation.Menu);
			}
			if (view is Google.Android.Material.TextField.TextInputLayout input)
			{
				var hint = Get("hint");
				if (hint != null)
					input.Hint = ResourceTable.ResolveText(hint);
			}
		}

		/// <summary>The view class a layout element names.</summary>
		internal static Type ResolveViewType(string name, bool hasChildren)
		{
			var type = FindType(name, typeof(View));
			return type ?? (hasChildren ? typeof(Android.Widget.LinearLayout) : typeof(View));
		}

		/// <summary>Finds a class below baseType by a layout name: "TextView", "androidx.recyclerview.widget.RecyclerView",
		/// "com.google.android.material...", or the app's own "namespace.ClassName" in any case.</summary>
		internal static Type FindType(string name, Type baseType)
		{
			var type = FindTypeIn(name, baseType);
			if (type == null && baseType == typeof(View) && name.Contains('.'))
			{
				_viewTypes = null;
				type = FindTypeIn(name, baseType);
			}
			return type;
		}

		private static Type FindTypeIn(string name, Type baseType)
		{
			Index(baseType, out var byName, out var byShortName);
			var key = name.ToLowerInvariant();
			if (key.StartsWith("com."))
				key = key.Substring(4);
			if (byName.TryGetValue(key, out var type))
				return type;
			if (!key.Contains('.'))
			{
				foreach (var prefix in new[] { "android.widget.", "android.views.", "android.webkit." })
					if (byName.TryGetValue(prefix + key, out type))
						return type;
			}
			var shortName = key.Substring(key.LastIndexOf('.') + 1);
			return byShortName.TryGetValue(shortName, out type) ? type : null;
		}

		private static void Index(Type baseType, out Dictionary<string, Type> byName, out Dictionary<string, Type> byShortName)
		{
			if (baseType == typeof(View) && _viewTypes != null)
			{
				byName = _viewTypes;
				byShortName = _viewTypesByShortName;
				return;
			}
			byName = new Dictionary<string, Type>();
			byShortName = new Dictionary<string, Type>();
			foreach (var type in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(AndroidHost.SafeTypes))
			{
				if (type.IsAbstract || !baseType.IsAssignableFrom(type) || type.FullName == null)
					continue;
				var full = type.FullName.Replace('+', '.').ToLowerInvariant();
				byName[full] = type;
				var shortName = type.Name.ToLowerInvariant();
				if (!byShortName.ContainsKey(shortName) || type.Assembly == typeof(View).Assembly)
					byShortName[shortName] = type;
			}
			if (baseType == typeof(View))
			{
				_viewTypes = byName;
				_viewTypesByShortName = byShortName;
			}
		}

		private sealed class XmlAttributeSet : IAttributeSet
		{
			private readonly List<XAttribute> _attributes;

			public XmlAttributeSet(XElement element) { _attributes = element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList(); }

			public int AttributeCount => _attributes.Count;
			public string GetAttributeName(int index) => _attributes[index].Name.LocalName;
			public string GetAttributeValue(int index) => _attributes[index].Value;
			public string GetAttributeValue(string namespaceUri, string name) => (string)_attributes.FirstOrDefault(a => a.Name.LocalName == name && (namespaceUri == null || a.Name.NamespaceName == namespaceUri));
		}
	}

	public interface IMenu : IDisposable
	{
		IMenuItem FindItem(int id);
		IMenuItem GetItem(int index);
		void RemoveItem(int id);
		void Clear();
		int Size();
	}

	public interface ISubMenu : IMenu
	{
		IMenuItem Item { get; }
	}

	public interface IMenuItem : IDisposable
	{
		int ItemId { get; }
		Java.Lang.ICharSequence TitleFormatted { get; }
		bool IsVisible { get; }
		bool IsEnabled { get; }
		View ActionView { get; }
		IMenuItem SetTitle(string title);
		IMenuItem SetTitle(Java.Lang.ICharSequence title);
		IMenuItem SetVisible(bool visible);
		IMenuItem SetEnabled(bool enabled);
	}

	/// <summary>A menu keeps its items in order.</summary>
	public class Menu : Java.Lang.Object, IMenu
	{
		private readonly List<MenuItem> _items = new List<MenuItem>();

		public Menu(Context context) { Context = context; }

		public Context Context { get; }
		public IReadOnlyList<MenuItem> Items => _items;

		internal MenuItem AddItem(MenuItem item)
		{
			_items.Add(item);
			return item;
		}

		public IMenuItem FindItem(int id)
		{
			foreach (var item in _items)
			{
				if (item.ItemId == id)
					return item;
				var inner = item.SubMenu?.FindItem(id);
				if (inner != null)
					return inner;
			}
			return null;
		}

		public IMenuItem GetItem(int index) => _items[index];
		public void RemoveItem(int id) => _items.RemoveAll(i => i.ItemId == id);
		public void Clear() => _items.Clear();
		public int Size() => _items.Count;
	}

	public sealed class SubMenu : Menu, ISubMenu
	{
		public SubMenu(Context context, IMenuItem item) : base(context) { Item = item; }

		public IMenuItem Item { get; }
	}

	public class MenuItem : Java.Lang.Object, IMenuItem
	{
		public MenuItem(Context context, int itemId, string title) { Context = context; ItemId = itemId; Title = title; }

		public Context Context { get; }
		public int ItemId { get; }
		public string Title { get; private set; }
		public Java.Lang.ICharSequence TitleFormatted => Title == null ? null : new Java.Lang.String(Title);
		public bool IsVisible { get; private set; } = true;
		public bool IsEnabled { get; private set; } = true;
		public ISubMenu SubMenu { get; internal set; }
		public View ActionView { get; private set; }

		public IMenuItem SetTitle(string title) { Title = title; return this; }
		public IMenuItem SetTitle(Java.Lang.ICharSequence title) => SetTitle(title?.ToString());
		public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
		public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
		public IMenuItem SetActionView(View view) { ActionView = view; return this; }

		public override string ToString() => Title;
	}

	/// <summary>Fills a menu from a res/menu XML file (item id, title, visible, enabled, checked, app:actionViewClass,
	/// groups and sub-menus).</summary>
	public class MenuInflater : Java.Lang.Object
	{
		private readonly Context _context;

		public MenuInflater(Context context) { _context = context; }

		public void Inflate(int menuRes, IMenu menu)
		{
			var file = ResourceTable.FindFile(menuRes);
			if (file == null)
				throw new InflateException($"no menu file for resource 0x{menuRes:x8} ({ResourceTable.GetName(menuRes) ?? "unknown"})");
			Fill(XDocument.Load(file).Root, (Menu)menu, true, true, 0);
		}

		private void Fill(XElement parent, Menu menu, bool visible, bool enabled, int groupId)
		{
			string Get(XElement e, string name, string ns = LayoutInflater.AndroidNs) => (string)e.Attribute(XName.Get(name, ns));
			foreach (var element in parent.Elements())
			{
				if (element.Name.LocalName == "group")
				{
					Fill(element, menu, visible && Get(element, "visible") != "false", enabled && Get(element, "enabled") != "false",
						ResourceTable.ParseReference(Get(element, "id")));
					continue;
				}
				if (element.Name.LocalName != "item")
					continue;
				var item = new MenuItem(_context, ResourceTable.ParseReference(Get(element, "id")), ResourceTable.ResolveText(Get(element, "title")))
				{
				};
				item.SetVisible(visible && Get(element, "visible") != "false");
				item.SetEnabled(enabled && Get(element, "enabled") != "false");
				var actionViewClass = Get(element, "actionViewClass", LayoutInflater.AppNs) ?? Get(element, "actionViewClass");
				if (actionViewClass != null)
				{
					var type = LayoutInflater.ResolveViewType(actionViewClass, false);
					item.SetActionView((View)Activator.CreateInstance(type, _context));
				}
				var subMenu = element.Element("menu");
				if (subMenu != null)
				{
					var sub = new SubMenu(_context, item);
					item.SubMenu = sub;
					Fill(subMenu, sub, true, true, 0);
				}
				menu.AddItem(item);
			}
		}
	}

	public class Window : Java.Lang.Object
	{
		public Window(Context context)
		{
			Context = context;
			DecorView = new Android.Widget.FrameLayout(context);
			ContentParent = new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
			DecorView.AddView(ContentParent);
		}

		public Context Context { get; }

		/// <summary>The window's root view; the content view sits in ContentParent below it.</summary>
		public Android.Widget.FrameLayout DecorView { get; }
		public Android.Widget.FrameLayout ContentParent { get; }
		public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
		public WindowManagerFlags Flags { get; private set; }
		public SoftInput SoftInputMode { get; private set; }

		public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
		public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
		public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
		public bool RequestFeature(WindowFeatures featureId) => true;
		public void SetBackgroundDrawableResource(int resId) { }
		public void SetGravity(GravityFlags gravity) => Attributes.Gravity = gravity;
	}

	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }

		public GravityFlags Gravity { get; set; }
		public int WindowAnimations { get; set; }
	}

	[Flags]
	public enum WindowManagerFlags
	{
		Fullscreen = 0x400,
		ForceNotFullscreen = 0x800,
	}

	public enum WindowFeatures
	{
		NoTitle = 1,
	}

	[Flags]
	public enum SoftInput
	{
		StateUnspecified = 0,
		StateHidden = 2,
		StateAlwaysHidden = 3,
		StateVisible = 4,
		StateAlwaysVisible = 5,
		AdjustResize = 0x10,
		AdjustPan = 0x20,
		AdjustNothing = 0x30,
	}

	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0,
		CenterHorizontal = 1,
		Left = 3,
		Right = 5,
		CenterVertical = 16,
		Center = 17,
		Top = 48,
		Bottom = 80,
		Start = 0x800003,
		End = 0x800005,
	}

	public enum Keycode
	{
		Back = 4,
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1,
	}

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }

		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
	}

	public class MotionEvent : Java.Lang.Object
	{
		public MotionEvent(MotionEventActions action) { Action = action; }

		public MotionEventActions Action { get; }
	}

	[Flags]
	public enum ScrollAxis
	{
		None = 0,
		Horizontal = 1,
		Vertical = 2,
	}

	/// <summary>Layout listeners are called once the view tree is laid out: when the main looper next runs.</summary>
	public class ViewTreeObserver : Java.Lang.Object
	{
		private readonly List<IOnGlobalLayoutListener> _listeners = new List<IOnGlobalLayoutListener>();

		public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
		{
			_listeners.Add(listener);
			Looper.MainLooper.Post(() =>
			{
				if (_listeners.Contains(listener))
					listener.OnGlobalLayout();
			});
		}

		public interface IOnGlobalLayoutListener
		{
			void OnGlobalLayout();
		}
	}

	/// <summary>Property animations end at once: the view takes the final values.</summary>
	public class ViewPropertyAnimator : Java.Lang.Object
	{
		private readonly View _view;

		internal ViewPropertyAnimator(View view) { _view = view; }

		public ViewPropertyAnimator ScaleX(float value) { _view.ScaleX = value; return this; }
		public ViewPropertyAnimator ScaleY(float value) { _view.ScaleY = value; return this; }
		public ViewPropertyAnimator SetDuration(long duration) => this;
		public void Start() { }
	}
}

namespace Android.Views.Animations
{
	/// <summary>An animation that ends as soon as it starts: the listener hears start and end on the main looper.</summary>
	public class Animation : Java.Lang.Object
	{
		private IAnimationListener _listener;

		public Animation() { }

		public bool HasStarted { get; private set; }
		public bool HasEnded { get; private set; }
		public long Duration { get; set; }
		public long StartOffset { get; set; }

		public void SetAnimationListener(IAnimationListener listener) => _listener = listener;

		internal void Run()
		{
			HasStarted = true;
			HasEnded = false;
			_listener?.OnAnimationStart(this);
			Android.OS.Looper.MainLooper.Post(() =>
			{
				HasEnded = true;
				_listener?.OnAnimationEnd(this);
			});
		}

		public interface IAnimationListener
		{
			void OnAnimationEnd(Animation animation);
			void OnAnimationRepeat(Animation animation);
			void OnAnimationStart(Animation animation);
		}
	}

	public static class AnimationUtils
	{
		public static Animation LoadAnimation(Context context, int id) => new Animation();
	}

	public class DecelerateInterpolator : Java.Lang.Object
	{
	}
}

namespace Android.Views.InputMethods
{
	[Flags]
	public enum HideSoftInputFlags
	{
		None = 0,
		ImplicitOnly = 1,
		NotAlways = 2,
	}

	[Flags]
	public enum ShowFlags
	{
		Implicit = 1,
		Forced = 2,
	}

	public enum ImeAction
	{
		Unspecified = 0,
		None = 1,
		Go = 2,
		Search = 3,
		Send = 4,
		Next = 5,
		Done = 6,
	}

	/// <summary>The soft keyboard: only whether it is shown.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool IsKeyboardShown { get; private set; }

		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) { IsKeyboardShown = false; return true; }
		public bool HideSoftInputFromWindow(IBinder windowToken, int flags) { IsKeyboardShown = false; return true; }
		public bool ShowSoftInput(View view, ShowFlags flags) { IsKeyboardShown = true; return true; }
		public bool ShowSoftInput(View view, int flags) { IsKeyboardShown = true; return true; }
		public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) => IsKeyboardShown = !IsKeyboardShown;
		public void ToggleSoftInput(int showFlags, int hideFlags) => IsKeyboardShown = !IsKeyboardShown;
	}
}
