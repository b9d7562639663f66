// Stand-in for the Android host: Android.Widget. Widgets keep what is set on them (text, checked, value, adapter ...)
// and raise their events when invoked (PerformClick, setting Text, Checked); adapter views ask their adapter for rows;
// a shown Toast is kept by AndroidHost.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public class TextView : View
	{
		private string _text = string.Empty;
		private readonly List<ITextWatcher> _watchers = new List<ITextWatcher>();
		private IOnEditorActionListener _editorActionListener;
		private Drawable[] _compound = new Drawable[4];

		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected TextView(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		/// <summary>Setting the text raises TextChanged, AfterTextChanged and the text watchers.</summary>
		public string Text
		{
			get => _text;
			set => SetTextCore(value, null);
		}

		public IEditable EditableText => new Editable(this);
		public string Hint { get; set; }
		public Typeface Typeface { get; set; }
		public TypefaceStyle TypefaceStyle { get; private set; }
		public float TextSize { get; set; } = 14;
		public ColorStateList TextColors { get; private set; }
		public ColorStateList HintTextColors { get; private set; }
		public InputTypes InputType { get; set; }
		public MatchOptions AutoLinkMask { get; set; }
		public bool LinksClickable { get; set; }
		public IMovementMethod MovementMethod { get; set; }
		public int CompoundDrawablePadding { get; set; }
		public ColorStateList CompoundDrawableTintList { get; set; }
		public int MaxLines { get; private set; } = int.MaxValue;
		public int LineCount => string.IsNullOrEmpty(_text) ? 0 : Math.Min(MaxLines, _text.Split('\n').Length);
		public Android.Text.Layout Layout => new Android.Text.Layout(this);
		public IInputFilter[] Filters { get; private set; } = new IInputFilter[0];
		public int SelectionStart { get; private set; }
		public int SelectionEnd { get; private set; }

		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

		public void SetText(string text) => SetTextCore(text, null);
		public void SetText(string text, BufferType type) => SetTextCore(text, null);
		public void SetText(Java.Lang.ICharSequence text, BufferType type) => SetTextCore(text?.ToString(), text);
		public int Length() => _text.Length;

		private void SetTextCore(string value, Java.Lang.ICharSequence formatted)
		{
			value = value ?? string.Empty;
			foreach (var filter in Filters.OfType<InputFilterLengthFilter>())
				if (value.Length > filter.Max)
					value = value.Substring(0, filter.Max);
			var old = _text;
			foreach (var watcher in _watchers.ToList())
				watcher.BeforeTextChanged(new Java.Lang.String(old), 0, old.Length, value.Length);
			_text = value;
			SelectionStart = SelectionEnd = value.Length;
			foreach (var watcher in _watchers.ToList())
				watcher.OnTextChanged(new Java.Lang.String(value), 0, old.Length, value.Length);
			TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, old.Length, value.Length));
			foreach (var watcher in _watchers.ToList())
				watcher.AfterTextChanged(EditableText);
			AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(EditableText));
		}

		public void AddTextChangedListener(ITextWatcher watcher) => _watchers.Add(watcher);
		public void RemoveTextChangedListener(ITextWatcher watcher) => _watchers.Remove(watcher);

		public void SetOnEditorActionListener(IOnEditorActionListener listener) => _editorActionListener = listener;

		/// <summary>The keyboard's action key (Done, Search, ...).</summary>
		public bool OnEditorAction(ImeAction actionCode)
		{
			return _editorActionListener?.OnEditorAction(this, actionCode, null) == true;
		}

		public void SetTextColor(Color color) => TextColors = ColorStateList.ValueOf(color);
		public void SetTextColor(ColorStateList colors) => TextColors = colors;
		public void SetHintTextColor(ColorStateList colors) => HintTextColors = colors;
		public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
		public void SetTypeface(Typeface typeface, TypefaceStyle style) { Typeface = typeface; TypefaceStyle = style; }
		public void SetMaxLines(int maxLines) => MaxLines = maxLines;
		public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;
		public void SetHorizontallyScrolling(bool whether) { }
		public void SetScroller(Scroller s) { }
		public void SetFilters(IInputFilter[] filters) => Filters = filters ?? new IInputFilter[0];

		public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) => _compound = new[] { left, top, right, bottom };
		public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) => _compound = new[] { left, top, right, bottom }.Select(id => id == 0 ? null : new Drawable { ResourceId = id }).ToArray();
		public void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable start, Drawable top, Drawable end, Drawable bottom) => SetCompoundDrawablesWithIntrinsicBounds(start, top, end, bottom);
		public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom) => SetCompoundDrawablesWithIntrinsicBounds(start, top, end, bottom);
		public Drawable[] GetCompoundDrawables() => _compound.ToArray();
		public Drawable[] GetCompoundDrawablesRelative() => _compound.ToArray();

		public void SetSelection(int index) { SelectionStart = SelectionEnd = Math.Min(index, _text.Length); }

		public enum BufferType
		{
			Normal = 0,
			Spannable = 1,
			Editable = 2,
		}

		public interface IOnEditorActionListener
		{
			bool OnEditorAction(TextView v, [GeneratedEnum] ImeAction actionId, KeyEvent e);
		}

		/// <summary>The text of the view as an IEditable, written back to the view.</summary>
		private sealed class Editable : Java.Lang.Object, IEditable
		{
			private readonly TextView _view;

			public Editable(TextView view) { _view = view; }

			public int Length() => _view._text.Length;
			public char CharAt(int index) => _view._text[index];
			public override string ToString() => _view._text;
			public IEnumerator<char> GetEnumerator() => _view._text.GetEnumerator();
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
			public void Clear() => _view.Text = string.Empty;
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { Focusable = true; FocusableInTouchMode = true; }
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = true; FocusableInTouchMode = true; }
		public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Focusable = true; FocusableInTouchMode = true; }
		protected EditText(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { Clickable = true; }
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
		public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }
		protected Button(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		public void SetMinHeight(int minPixels) => SetMinimumHeight(minPixels);
	}

	/// <summary>Setting Checked raises CheckedChange and the listener when it changes; a tap toggles.</summary>
	public class CompoundButton : Button
	{
		private bool _checked;
		private IOnCheckedChangeListener _listener;

		public CompoundButton(Context context) : base(context) { }
		public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected CompoundButton(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		public bool Checked
		{
			get => _checked;
			set
			{
				if (_checked == value)
					return;
				_checked = value;
				_listener?.OnCheckedChanged(this, value);
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public void SetOnCheckedChangeListener(IOnCheckedChangeListener listener) => _listener = listener;
		public virtual void Toggle() => Checked = !Checked;

		internal override void OnPerformClick() => Toggle();

		public interface IOnCheckedChangeListener
		{
			void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; }
		}
	}

	/// <summary>Keeps the earliest and latest dates it allows (milliseconds since the epoch).</summary>
	public class DatePicker : FrameLayout
	{
		public DatePicker(Context context) : base(context) { }

		public long MinDate { get; set; }
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
	}

	/// <summary>A tap checks it (it does not uncheck).</summary>
	public class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context) { }
		public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RadioButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public override void Toggle() => Checked = true;
	}

	/// <summary>The framework search box (files that use Android.Widget only). SetQuery is typing into it: the query listener hears it.</summary>
	public class SearchView : LinearLayout
	{
		private IOnQueryTextListener _queryListener;
		private IOnCloseListener _closeListener;

		public SearchView(Context context) : base(context) { }
		public SearchView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public string Query { get; private set; } = string.Empty;
		public string QueryHint { get; set; }
		public bool Iconified { get; set; } = true;

		public void SetOnQueryTextListener(IOnQueryTextListener listener) => _queryListener = listener;
		public void SetOnCloseListener(IOnCloseListener listener) => _closeListener = listener;
		public void SetIconifiedByDefault(bool iconified) => Iconified = iconified;

		public void SetQuery(string query, bool submit)
		{
			Query = query ?? string.Empty;
			_queryListener?.OnQueryTextChange(Query);
			if (!submit)
				return;
			_queryListener?.OnQueryTextSubmit(Query);
		}

		/// <summary>The close (x) button.</summary>
		public void PerformClose()
		{
			if (_closeListener?.OnClose() == true)
				return;
			SetQuery(string.Empty, false);
			Iconified = true;
		}

		public interface IOnQueryTextListener
		{
			bool OnQueryTextChange(string newText);
			bool OnQueryTextSubmit(string query);
		}

		public interface IOnCloseListener
		{
			bool OnClose();
		}
	}

	public class Switch : CompoundButton
	{
		public Switch(Context context) : base(context) { }
		public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected ImageView(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		/// <summary>The image last set: a resource id, a bitmap, a drawable or a URI.</summary>
		public int ImageResource { get; private set; }
		public Bitmap ImageBitmap { get; private set; }
		public Drawable Drawable { get; private set; }
		public Android.Net.Uri ImageUri { get; private set; }

		public void SetImageResource(int resId) { ImageResource = resId; Drawable = new Drawable { ResourceId = resId }; }
		public void SetImageBitmap(Bitmap bm) { ImageBitmap = bm; Drawable = null; }
		public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
		public void SetImageURI(Android.Net.Uri uri) => ImageUri = uri;
		public void SetMaxHeight(int maxHeight) { }
		public void SetMaxWidth(int maxWidth) { }
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { Clickable = true; }
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
		public ImageButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; }
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
	}

	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1,
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected FrameLayout(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		public virtual bool DispatchTouchEvent(MotionEvent e) => false;
	}

	public class LinearLayout : ViewGroup
	{
		public const int Horizontal = 0;
		public const int Vertical = 1;

		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
		protected LinearLayout(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		public Orientation Orientation { get; set; }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
		}
	}

	public enum LayoutRules
	{
		LeftOf = 0,
		RightOf = 1,
		Above = 2,
		Below = 3,
		AlignParentLeft = 9,
		AlignParentTop = 10,
		AlignParentRight = 11,
		AlignParentBottom = 12,
		CenterInParent = 13,
		CenterHorizontal = 14,
		CenterVertical = 15,
		AlignParentStart = 20,
		AlignParentEnd = 21,
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public new class LayoutParams : MarginLayoutParams
		{
			private readonly Dictionary<LayoutRules, int> _rules = new Dictionary<LayoutRules, int>();

			public LayoutParams(int width, int height) : base(width, height) { }
			public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }

			public void AddRule(LayoutRules verb) => _rules[verb] = -1;
			public void AddRule(LayoutRules verb, int subject) => _rules[verb] = subject;
			public void RemoveRule(LayoutRules verb) => _rules.Remove(verb);
		}
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
	}

	public class Scroller : Java.Lang.Object
	{
		public Scroller(Context context) { }
	}

	public interface IAdapter
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter
	{
	}

	public interface ISpinnerAdapter : IAdapter
	{
		View GetDropDownView(int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		internal event Action Changed;

		protected BaseAdapter() { }
		protected BaseAdapter(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);

		public virtual void NotifyDataSetChanged() => Changed?.Invoke();
	}

	/// <summary>Rows are TextViews (or the given layout) showing each item's ToString().</summary>
	public class ArrayAdapter<T> : BaseAdapter
	{
		private readonly List<T> _items;
		private readonly int _resource;
		private readonly int _textViewResourceId;
		private int _dropDownResource;

		public ArrayAdapter(Context context, int resource, IList<T> objects) : this(context, resource, 0, objects) { }
		public ArrayAdapter(Context context, int resource, int textViewResourceId, T[] objects) : this(context, resource, textViewResourceId, (IList<T>)objects) { }
		public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
		{
			Context = context;
			_resource = resource;
			_textViewResourceId = textViewResourceId;
			_items = objects.ToList();
		}

		public Context Context { get; }
		public override int Count => _items.Count;

		public override Java.Lang.Object GetItem(int position)
		{
			object item = _items[position];
			return item as Java.Lang.Object ?? new Java.Lang.String(item?.ToString());
		}

		public override long GetItemId(int position) => position;
		public void SetDropDownViewResource(int resource) => _dropDownResource = resource;

		public override View GetView(int position, View convertView, ViewGroup parent) => Row(_resource, position, convertView, parent);
		public override View GetDropDownView(int position, View convertView, ViewGroup parent) => Row(_dropDownResource == 0 ? _resource : _dropDownResource, position, convertView, parent);

		private View Row(int resource, int position, View convertView, ViewGroup parent)
		{
			var view = convertView;
			if (view == null)
				view = ResourceTable.FindFile(resource) != null ? LayoutInflater.From(Context).Inflate(resource, parent, false) : new TextView(Context) { Id = Android.Resource.Id.Text1 };
			var text = _textViewResourceId != 0 ? view.FindViewById<TextView>(_textViewResourceId) : view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1);
			if (text != null)
				text.Text = _items[position]?.ToString();
			return view;
		}
	}

	/// <summary>An adapter view shows one row per adapter item, asked from the adapter when it is set or changes.</summary>
	public abstract class AdapterView : ViewGroup
	{
		private IAdapter _adapter;

		protected AdapterView(Context context) : base(context) { }
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		protected IAdapter RawAdapter
		{
			get => _adapter;
			set
			{
				if (_adapter is BaseAdapter oldBase)
					oldBase.Changed -= Refresh;
				_adapter = value;
				if (_adapter is BaseAdapter newBase)
					newBase.Changed += Refresh;
				Refresh();
			}
		}

		public int SelectedItemPosition { get; protected set; } = -1;

		public virtual void SetSelection(int position)
		{
			if (position == SelectedItemPosition)
				return;
			SelectedItemPosition = position;
		}

		protected virtual void Refresh()
		{
			RemoveAllViews();
			if (_adapter == null)
				return;
			for (var i = 0; i < _adapter.Count; i++)
				AddView(_adapter.GetView(i, null, this));
			if (SelectedItemPosition < 0 && _adapter.Count > 0)
				SetSelection(0);
		}
	}

	public class Spinner : AdapterView
	{
		public Spinner(Context context) : base(context) { }
		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ISpinnerAdapter Adapter { get => (ISpinnerAdapter)RawAdapter; set => RawAdapter = value; }
		public string Prompt { get; set; }
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1,
	}

	/// <summary>A shown toast is kept in AndroidHost.Toasts.</summary>
	public class Toast : Java.Lang.Object
	{
		public Toast(Context context) { Context = context; }

		public Context Context { get; }
		public string Text { get; private set; }
		public ToastLength Duration { get; set; }

		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context) { Text = text, Duration = duration };
		public static Toast MakeText(Context context, int resId, ToastLength duration) => MakeText(context, context.GetString(resId), duration);
		public static Toast MakeText(Context context, Java.Lang.ICharSequence text, ToastLength duration) => MakeText(context, text?.ToString(), duration);

		public void Show() => AndroidHost.AddToast(this);

		public override string ToString() => Text;
	}

	/// <summary>Keeps its menu; Show makes it AndroidHost.ShownPopupMenu, and PerformItemClick picks an item.</summary>
	public class PopupMenu : Java.Lang.Object
	{
		private IOnMenuItemClickListener _listener;

		public PopupMenu(Context context, View anchor)
		{
			Context = context;
			Menu = new Menu(context);
		}

		public Context Context { get; }
		public IMenu Menu { get; }
		public MenuInflater MenuInflater => new MenuInflater(Context);

		public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

		public void Inflate(int menuRes) => MenuInflater.Inflate(menuRes, Menu);
		public void SetOnMenuItemClickListener(IOnMenuItemClickListener listener) => _listener = listener;
		public void Show() => AndroidHost.ShownPopupMenu = this;

		public void Dismiss()
		{
			if (AndroidHost.ShownPopupMenu == this)
				AndroidHost.ShownPopupMenu = null;
		}

		/// <summary>A tap on the item: true when this menu holds it (it takes the choice, whether the app's listener returns
		/// true or not).</summary>
		public bool PerformItemClick(int itemId)
		{
			var item = Menu.FindItem(itemId);
			if (item == null)
				return false;
			Dismiss();
			var handled = _listener?.OnMenuItemClick(item) == true;
			MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(handled, item));
			return true;
		}

		public interface IOnMenuItemClickListener
		{
			bool OnMenuItemClick(IMenuItem item);
		}

		public class MenuItemClickEventArgs : EventArgs
		{
			public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
			public bool Handled { get; set; }
			public IMenuItem Item { get; }
		}
	}

	/// <summary>Keeps its range, displayed values and value; SetValueByUser is a user's pick and raises ValueChanged.</summary>
	public class NumberPicker : LinearLayout
	{
		private IOnValueChangeListener _listener;

		public NumberPicker(Context context) : base(context) { }
		public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public int MinValue { get; set; }
		public int MaxValue { get; set; }
		public int Value { get; set; }
		public string[] DisplayedValues { get; private set; }

		public void SetDisplayedValues(string[] displayedValues) => DisplayedValues = displayedValues;
		public void SetOnValueChangedListener(IOnValueChangeListener listener) => _listener = listener;

		public void SetValueByUser(int value)
		{
			var old = Value;
			Value = value;
			_listener?.OnValueChange(this, old, value);
		}

		public interface IOnValueChangeListener
		{
			void OnValueChange(NumberPicker picker, int oldVal, int newVal);
		}
	}

	/// <summary>Shows the time since Base (SystemClock.ElapsedRealtime) as its text: started, it ticks at once and then every
	/// second on the main looper, while it is in the window of an activity or dialog, until it is stopped.</summary>
	public class Chronometer : TextView
	{
		private int _run;

		public Chronometer(Context context) : base(context) { }
		public Chronometer(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public long Base { get; set; }
		public bool IsRunning { get; private set; }
		public IOnChronometerTickListener OnChronometerTickListener { get; set; }

		public void Start()
		{
			if (IsRunning)
				return;
			IsRunning = true;
			var run = ++_run;
			Tick();
			PostDelayed(() => TickEverySecond(run), 1000);
		}

		public void Stop() => IsRunning = false;

		private void TickEverySecond(int run)
		{
			var root = RootView;
			if (!IsRunning || run != _run || !AndroidHost.Activities.Any(a => a.Window.DecorView == root) && !AndroidHost.Dialogs.Any(d => d.Window.DecorView == root))
				return;
			Tick();
			PostDelayed(() => TickEverySecond(run), 1000);
		}

		/// <summary>Updates the text to the elapsed time and tells the listeners.</summary>
		public void Tick()
		{
			var elapsed = TimeSpan.FromMilliseconds(Math.Max(0, Android.OS.SystemClock.ElapsedRealtime() - Base));
			Text = elapsed.TotalHours >= 1 ? elapsed.ToString(@"h\:mm\:ss") : elapsed.ToString(@"mm\:ss");
			OnChronometerTickListener?.OnChronometerTick(this);
		}

		public interface IOnChronometerTickListener
		{
			void OnChronometerTick(Chronometer chronometer);
		}
	}
}
