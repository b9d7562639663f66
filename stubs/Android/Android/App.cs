// Stand-in for the Android host: Android.App. Activities run their lifecycle when AndroidHost starts and finishes them,
// keep their content view, options menu and result; dialogs keep what is set on them and can be clicked; services,
// pending intents, notifications and alarms are kept by the host.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public enum Result
	{
		Canceled = 0,
		FirstUser = 1,
		Ok = -1,
	}

	public class Application : ContextWrapper
	{
		public Application() { }
		public Application(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		/// <summary>The application context (set by AndroidHost.Start).</summary>
		public static Context Context { get; internal set; }

		public virtual void OnCreate() { }
		public virtual void OnLowMemory() { }
	}

	public class Activity : ContextWrapper
	{
		internal enum LifeState { Initial, Created, Started, Resumed, Paused, Stopped, Destroyed }

		private Window _window;
		internal LifeState State;
		internal Result ResultCode = Result.Canceled;
		internal Intent ResultData;
		internal Action<Result, Intent> ResultTarget;
		internal Menu OptionsMenu;

		public Activity() { }
		public Activity(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		public Intent Intent { get; set; }
		public Application Application => AndroidHost.Application;
		public Window Window => _window ?? (_window = new Window(this));
		public LayoutInflater LayoutInflater => new LayoutInflater(this);
		public MenuInflater MenuInflater => new MenuInflater(this);
		public bool IsFinishing { get; internal set; }
		public bool IsDestroyed => State == LifeState.Destroyed;
		public bool HasWindowFocus => State == LifeState.Resumed && AndroidHost.Dialogs.Count == 0;

		/// <summary>The options menu as last built (for the device program).</summary>
		public IMenu Menu => OptionsMenu;

		public virtual void SetContentView(int layoutResID)
		{
			Window.ContentParent.RemoveAllViews();
			LayoutInflater.Inflate(layoutResID, Window.ContentParent, true);
		}

		public virtual void SetContentView(View view)
		{
			Window.ContentParent.RemoveAllViews();
			Window.ContentParent.AddView(view);
		}

		public View FindViewById(int id) => Window.DecorView.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

		public void RunOnUiThread(Action action)
		{
			if (Looper.MainLooper.IsCurrentThread)
				action();
			else
				Looper.MainLooper.Post(action);
		}

		/// <summary>
		/// In this stub this always returns true and changes nothing. On Android the feature is
		/// applied to the window, and false means it was not.
		/// </summary>
		public bool RequestWindowFeature(WindowFeatures featureId) => true;

		public void SetResult(Result resultCode) => SetResult(resultCode, null);

		public void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		public void StartActivityForResult(Intent intent, int requestCode) => AndroidHost.StartActivity(intent, this, requestCode, null);
		public void StartActivityForResult(Type activityType, int requestCode) => StartActivityForResult(new Intent(this, activityType), requestCode);

		public virtual void Finish() => AndroidHost.FinishActivity(this);
		public void FinishAffinity() => AndroidHost.FinishAll();

		public void InvalidateOptionsMenu() => Looper.MainLooper.Post(() => AndroidHost.BuildOptionsMenu(this));

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
		public virtual void OnBackPressed() => Finish();
		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
		public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		public virtual bool OnNavigateUp() => false;
		public virtual void OnLowMemory() { }
		/// <summary>
		/// In this stub this always returns false and dispatches nothing. On Android the touch is
		/// passed to the window's views.
		/// </summary>
		public virtual bool DispatchTouchEvent(MotionEvent ev) => false;

		internal void PerformCreate(Bundle state) { OnCreate(state); State = LifeState.Created; DispatchHostState(); }
		internal void PerformStart() { OnStart(); State = LifeState.Started; DispatchHostState(); }
		internal void PerformResume() { OnResume(); State = LifeState.Resumed; DispatchHostState(); }
		internal void PerformPause() { State = LifeState.Paused; DispatchHostState(); OnPause(); }
		internal void PerformStop() { State = LifeState.Stopped; DispatchHostState(); OnStop(); }
		internal void PerformDestroy() { State = LifeState.Destroyed; DispatchHostState(); OnDestroy(); }
		internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
		internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

		/// <summary>Lets the fragments follow the activity's state (FragmentActivity).</summary>
		internal virtual void DispatchHostState() { }

		/// <summary>Adds the fragments' items to the options menu (FragmentActivity).</summary>
		internal virtual void DispatchCreateOptionsMenu(IMenu menu) { }

		/// <summary>Offers a selected item to the fragments (FragmentActivity).</summary>
		internal virtual bool DispatchOptionsItemSelected(IMenuItem item) => false;
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		private Window _window;
		private IDialogInterfaceOnKeyListener _keyListener;
		private IDialogInterfaceOnCancelListener _cancelListener;
		private IDialogInterfaceOnDismissListener _dismissListener;
		private bool _created;

		public Dialog(Context context) { Context = context; }
		/// <summary>
		/// themeResId is ignored in this stub. On Android the dialog uses that theme.
		/// </summary>
		public Dialog(Context context, int themeResId) { Context = context; }
		public Dialog(Context context, bool cancelable, IDialogInterfaceOnCancelListener cancelListener) { Context = context; Cancelable = cancelable; _cancelListener = cancelListener; }
		public Dialog(Context context, bool cancelable, EventHandler cancelHandler) { Context = context; Cancelable = cancelable; CancelEvent += cancelHandler; }
		protected Dialog(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { Context = AndroidHost.CurrentActivity; }

		public Context Context { get; }
		public Window Window => _window ?? (_window = new Window(Context));
		public bool IsShowing { get; private set; }
		public bool Cancelable { get; private set; } = true;
		public bool CanceledOnTouchOutside { get; private set; } = true;
		public string Title { get; private set; }
		public LayoutInflater LayoutInflater => new LayoutInflater(Context);

		public event EventHandler DismissEvent;
		public event EventHandler CancelEvent;

		public virtual void SetContentView(View view)
		{
			Window.ContentParent.RemoveAllViews();
			Window.ContentParent.AddView(view);
		}

		public virtual void SetContentView(int layoutResID)
		{
			Window.ContentParent.RemoveAllViews();
			LayoutInflater.Inflate(layoutResID, Window.ContentParent, true);
		}

		public View FindViewById(int id) => Window.DecorView.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

		public virtual void SetTitle(string title) => Title = title;
		public void SetTitle(int titleId) => SetTitle(Context.GetString(titleId));
		public void SetCancelable(bool flag) => Cancelable = flag;
		public void SetCanceledOnTouchOutside(bool cancel) => CanceledOnTouchOutside = cancel;
		public void SetOnKeyListener(IDialogInterfaceOnKeyListener listener) => _keyListener = listener;
		public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => _cancelListener = listener;
		public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => _dismissListener = listener;

		public void Create()
		{
			if (_created)
				return;
			_created = true;
			OnCreate(null);
		}

		protected virtual void OnCreate(Bundle savedInstanceState) { }

		public virtual void Show()
		{
			Create();
			if (IsShowing)
				return;
			IsShowing = true;
			AndroidHost.AddDialog(this);
		}

		public virtual void Hide()
		{
			IsShowing = false;
			AndroidHost.RemoveDialog(this);
		}

		public virtual void Dismiss()
		{
			if (!IsShowing && !AndroidHost.Dialogs.Contains(this))
				return;
			IsShowing = false;
			AndroidHost.RemoveDialog(this);
			_dismissListener?.OnDismiss(this);
			DismissEvent?.Invoke(this, EventArgs.Empty);
		}

		public virtual void Cancel()
		{
			_cancelListener?.OnCancel(this);
			CancelEvent?.Invoke(this, EventArgs.Empty);
			Dismiss();
		}

		/// <summary>The back key: offered to the key listener, then cancels a cancelable dialog.</summary>
		public virtual void OnBackPressed()
		{
			if (Cancelable)
				Cancel();
		}

		/// <summary>What the host does on the back key while this dialog is on top.</summary>
		public void PressBack()
		{
			if (_keyListener != null && (_keyListener.OnKey(this, Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back))
				| _keyListener.OnKey(this, Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back))))
				return;
			OnBackPressed();
		}
	}

	/// <summary>Keeps its title, message, buttons and list items; a button or item "click" runs its handler and dismisses.</summary>
	public class AlertDialog : Dialog
	{
		private readonly Dictionary<int, Button> _buttons = new Dictionary<int, Button>();
		private readonly Dictionary<int, EventHandler<DialogClickEventArgs>> _handlers = new Dictionary<int, EventHandler<DialogClickEventArgs>>();
		private EventHandler<DialogClickEventArgs> _itemHandler;
		private EventHandler<DialogMultiChoiceClickEventArgs> _multiChoiceHandler;
		private bool _singleChoice;

		protected AlertDialog(Context context) : base(context) { }
		protected AlertDialog(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		public string Message { get; private set; }
		public View View { get; private set; }
		public IListAdapter Adapter { get; private set; }

		/// <summary>The checked row of a single-choice list (-1: none), or the checked rows of a multi-choice list.</summary>
		public int CheckedItem { get; private set; } = -1;
		public bool[] CheckedItems { get; private set; }
		public IReadOnlyDictionary<int, Button> Buttons => _buttons;

		public void SetMessage(string message) => Message = message;
		public void SetView(View view)
		{
			View = view;
			SetContentView(view);
		}

		public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => AddButton(whichButton, text, handler);
		public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton((int)DialogButtonType.Positive, text, handler);
		public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => AddButton((int)DialogButtonType.Negative, text, handler);

		public Button GetButton(int whichButton) => _buttons.TryGetValue(whichButton, out var button) ? button : null;

		/// <summary>Clicks a button (DialogButtonType value).</summary>
		public void PerformButtonClick(int whichButton) => GetButton(whichButton)?.PerformClick();

		/// <summary>Picks a list item; in a multi-choice list it toggles the item and the dialog stays.</summary>
		public void PerformItemClick(int position)
		{
			if (CheckedItems != null)
			{
				CheckedItems[position] = !CheckedItems[position];
				_multiChoiceHandler?.Invoke(this, new DialogMultiChoiceClickEventArgs(position, CheckedItems[position]));
				return;
			}
			if (_singleChoice)
				CheckedItem = position;
			_itemHandler?.Invoke(this, new DialogClickEventArgs(position));
			Dismiss();
		}

		internal void AddButton(int which, string text, EventHandler<DialogClickEventArgs> handler)
		{
			var button = new DialogButton(Context) { Text = text };
			button.DefaultAction = () =>
			{
				_handlers[which]?.Invoke(this, new DialogClickEventArgs(which));
				Dismiss();
			};
			_buttons[which] = button;
			_handlers[which] = handler;
		}

		/// <summary>A dialog button runs its handler and dismisses the dialog, unless the app has put its own click
		/// listener on it (then only that runs, as on a device).</summary>
		private sealed class DialogButton : Button
		{
			public DialogButton(Context context) : base(context) { }

			public Action DefaultAction { get; set; }

			public override bool PerformClick()
			{
				if (!Enabled)
					return false;
				if (HasClickHandlers)
					return base.PerformClick();
				DefaultAction?.Invoke();
				return true;
			}
		}

		public class Builder : Java.Lang.Object
		{
			private readonly AlertDialog _dialog;

			public Builder(Context context) { _dialog = new AlertDialog(context); }
			protected Builder(AlertDialog dialog) { _dialog = dialog; }

			public Context Context => _dialog.Context;

			public Builder SetTitle(string title) { _dialog.SetTitle(title); return this; }
			public Builder SetMessage(string message) { _dialog.Message = message; return this; }
			public Builder SetCancelable(bool cancelable) { _dialog.SetCancelable(cancelable); return this; }

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.AddButton((int)DialogButtonType.Positive, text, handler); return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.AddButton((int)DialogButtonType.Negative, text, handler); return this; }
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.AddButton((int)DialogButtonType.Neutral, text, handler); return this; }
			public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => SetPositiveButton(text, Wrap(listener));
			public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => SetNegativeButton(text, Wrap(listener));
			public Builder SetNeutralButton(string text, IDialogInterfaceOnClickListener listener) => SetNeutralButton(text, Wrap(listener));

			public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog.Adapter = adapter;
				_dialog._itemHandler = handler;
				return this;
			}

			public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog.Adapter = new ArrayAdapter<string>(_dialog.Context, Android.Resource.Layout.SelectDialogItem, items);
				_dialog.CheckedItem = checkedItem;
				_dialog._singleChoice = true;
				_dialog._itemHandler = handler;
				return this;
			}

			public Builder SetMultiChoiceItems(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler)
			{
				_dialog.Adapter = new ArrayAdapter<string>(_dialog.Context, Android.Resource.Layout.SelectDialogItem, items);
				_dialog.CheckedItems = checkedItems ?? new bool[items.Length];
				_dialog._multiChoiceHandler = handler;
				return this;
			}

			public AlertDialog Create()
			{
				_dialog.Create();
				return _dialog;
			}

			public AlertDialog Show()
			{
				_dialog.Show();
				return _dialog;
			}

			private EventHandler<DialogClickEventArgs> Wrap(IDialogInterfaceOnClickListener listener)
				=> listener == null ? null : (EventHandler<DialogClickEventArgs>)((s, e) => listener.OnClick(_dialog, e.Which));
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context) { }
	}

	/// <summary>Keeps the date it shows (month from 0, as on a device); PickDate sets one, runs the handler and closes.</summary>
	public class DatePickerDialog : AlertDialog
	{
		private readonly EventHandler<DateSetEventArgs> _callBack;

		public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
		{
			_callBack = callBack;
			Year = year;
			MonthOfYear = monthOfYear;
			DayOfMonth = dayOfMonth;
		}

		public int Year { get; private set; }
		public int MonthOfYear { get; private set; }
		public int DayOfMonth { get; private set; }
		public DatePicker DatePicker { get; } = new DatePicker(Application.Context);

		public void PickDate(int year, int monthOfYear, int dayOfMonth)
		{
			Year = year;
			MonthOfYear = monthOfYear;
			DayOfMonth = dayOfMonth;
			_callBack?.Invoke(this, new DateSetEventArgs(year, monthOfYear, dayOfMonth));
			Dismiss();
		}

		public class DateSetEventArgs : EventArgs
		{
			public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth)
			{
				Year = year;
				MonthOfYear = monthOfYear;
				DayOfMonth = dayOfMonth;
			}

			public int Year { get; }
			public int MonthOfYear { get; }
			public int DayOfMonth { get; }
			public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
		}
	}

	/// <summary>Keeps the time it shows; PickTime sets one, runs the handler and closes.</summary>
	public class TimePickerDialog : AlertDialog
	{
		private readonly EventHandler<TimeSetEventArgs> _callBack;

		/// <summary>
		/// is24HourView is ignored in this stub. On Android it chooses the 12- or 24-hour clock.
		/// </summary>
		public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
		{
			_callBack = callBack;
			HourOfDay = hourOfDay;
			Minute = minute;
		}

		public int HourOfDay { get; private set; }
		public int Minute { get; private set; }

		public void PickTime(int hourOfDay, int minute)
		{
			HourOfDay = hourOfDay;
			Minute = minute;
			_callBack?.Invoke(this, new TimeSetEventArgs(hourOfDay, minute));
			Dismiss();
		}

		public class TimeSetEventArgs : EventArgs
		{
			public TimeSetEventArgs(int hourOfDay, int minute)
			{
				HourOfDay = hourOfDay;
				Minute = minute;
			}

			public int HourOfDay { get; }
			public int Minute { get; }
		}
	}

	public enum StartCommandResult
	{
		NotSticky = 2,
		Sticky = 1,
		RedeliverIntent = 3,
	}

	[Flags]
	public enum StartCommandFlags
	{
		Redelivery = 1,
		Retry = 2,
	}

	public abstract class Service : ContextWrapper
	{
		private int _foregroundId;

		protected Service() { }
		protected Service(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		public Application Application => AndroidHost.Application;

		/// <summary>The notification given to StartForeground, for the device program.</summary>
		public Notification ForegroundNotification { get; private set; }

		public virtual void OnCreate() { }
		public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
		public abstract IBinder OnBind(Intent intent);
		public virtual void OnDestroy() { }

		public void StartForeground(int id, Notification notification)
		{
			ForegroundNotification = notification;
			_foregroundId = id;
			AndroidHost.Notifications[id] = notification;
		}

		/// <summary>Leaves the foreground, removing its notification if asked (the host does when the service stops).</summary>
		public void StopForeground(bool removeNotification)
		{
			if (removeNotification && ForegroundNotification != null)
				lock (AndroidHost.Notifications)
					AndroidHost.Notifications.Remove(_foregroundId);
			ForegroundNotification = null;
		}

		public void StopSelf() => AndroidHost.StopService(this);
	}

	/// <summary>Handles each start on a worker thread, then stops.</summary>
	public abstract class IntentService : Service
	{
		protected IntentService() { }
		protected IntentService(string name) { }
		protected IntentService(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		protected abstract void OnHandleIntent(Intent intent);

		public override IBinder OnBind(Intent intent) => null;

		/// <summary>
		/// Each start runs in its own Task.Run, so intents can be handled at the same time and in
		/// any order, and each one calls StopSelf when done. Android's IntentService handles them
		/// one at a time on a single worker thread and stops after the last one.
		/// </summary>
		public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
		{
			System.Threading.Tasks.Task.Run(() =>
			{
				OnHandleIntent(intent);
				Looper.MainLooper.Post(StopSelf);
			});
			return StartCommandResult.NotSticky;
		}
	}

	[Flags]
	public enum PendingIntentFlags
	{
		OneShot = 0x40000000,
		NoCreate = 0x20000000,
		CancelCurrent = 0x10000000,
		UpdateCurrent = 0x8000000,
		Immutable = 0x4000000,
		Mutable = 0x2000000,
	}

	public sealed class PendingIntent : Java.Lang.Object
	{
		internal enum Kind { Activity, Broadcast, Service }

		private readonly Kind _kind;

		private PendingIntent(Kind kind, int requestCode, Intent intent) { _kind = kind; RequestCode = requestCode; Intent = intent; }

		public Intent Intent { get; }
		public int RequestCode { get; }
		public bool IsCanceled { get; private set; }

		/// <summary>
		/// flags are ignored in this stub, so each call gives a new PendingIntent. NoCreate never
		/// gives null here, unlike Android, which returns null when no matching one exists.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(Kind.Activity, requestCode, intent);
		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(Kind.Broadcast, requestCode, intent);
		public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(Kind.Service, requestCode, intent);

		public void Cancel() => IsCanceled = true;

		/// <summary>Does what the intent stands for: starts the activity or service, or sends the broadcast.</summary>
		public void Send() => Send(null, 0, null);

		/// <summary>As Send, with the extras of fillIn added to the intent.</summary>
		public void Send(Context context, int code, Intent fillIn)
		{
			if (IsCanceled)
				return;
			var intent = new Intent(Intent);
			if (fillIn?.Extras != null)
				intent.PutExtras(fillIn.Extras);
			if (_kind == Kind.Activity)
				AndroidHost.StartActivity(intent, null, -1, null);
			else if (_kind == Kind.Broadcast)
				AndroidHost.SendBroadcast(intent);
			else
				AndroidHost.StartService(intent);
		}
	}

	/// <summary>A notification as built by NotificationCompat.Builder.</summary>
	public class Notification : Java.Lang.Object
	{
		public string ChannelId { get; internal set; }
		public string Title { get; internal set; }
		public string Text { get; internal set; }
		public string SubText { get; internal set; }
		public string BigText { get; internal set; }
		public bool Ongoing { get; internal set; }
		public bool AutoCancel { get; internal set; }
		public PendingIntent ContentIntent { get; internal set; }
		public IList<(string Title, PendingIntent Intent)> Actions { get; } = new List<(string, PendingIntent)>();
	}

	public enum NotificationImportance
	{
		None = 0,
		Min = 1,
		Low = 2,
		Default = 3,
		High = 4,
		Max = 5,
	}

	public enum NotificationPriority
	{
		Min = -2,
		Low = -1,
		Default = 0,
		High = 1,
		Max = 2,
	}

	public enum NotificationVisibility
	{
		Secret = -1,
		Private = 0,
		Public = 1,
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }

		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
		public string Description { get; set; }
		public NotificationVisibility LockscreenVisibility { get; set; }
	}

	/// <summary>Shown notifications are kept in AndroidHost.Notifications by id.</summary>
	public class NotificationManager : Java.Lang.Object
	{
		public void CreateNotificationChannel(NotificationChannel channel) => AndroidHost.NotificationChannels[channel.Id] = channel;
		public void Notify(int id, Notification notification) => AndroidHost.Notifications[id] = notification;
		public void Cancel(int id) => AndroidHost.Notifications.Remove(id);
		public void CancelAll() => AndroidHost.Notifications.Clear();
	}

	public enum AlarmType
	{
		RtcWakeup = 0,
		Rtc = 1,
		ElapsedRealtimeWakeup = 2,
		ElapsedRealtime = 3,
	}

	/// <summary>Keeps the alarms that are set (AndroidHost.Alarms); the host sends each when it comes due.</summary>
	public class AlarmManager : Java.Lang.Object
	{
		public const long IntervalDay = 86400000L;

		public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => Add(type, triggerAtMillis, 0, operation);
		public void SetExactAndAllowWhileIdle(AlarmType type, long triggerAtMillis, PendingIntent operation) => Add(type, triggerAtMillis, 0, operation);
		public void SetRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) => Add(type, triggerAtMillis, intervalMillis, operation);

		public void Cancel(PendingIntent operation)
		{
			lock (AndroidHost.Alarms)
				AndroidHost.Alarms.RemoveAll(a => a.Operation.RequestCode == operation.RequestCode && a.Operation.Intent?.ComponentType == operation.Intent?.ComponentType);
		}

		private static void Add(AlarmType type, long trigger, long interval, PendingIntent operation)
		{
			lock (AndroidHost.Alarms)
			{
				AndroidHost.Alarms.RemoveAll(a => a.Operation.RequestCode == operation.RequestCode && a.Operation.Intent?.ComponentType == operation.Intent?.ComponentType);
				AndroidHost.Alarms.Add((type, trigger, interval, operation));
			}
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
		public Type ParentActivity { get; set; }
		public bool Exported { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string Label { get; set; }
		public string Theme { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ServiceAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }

		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
		public string DataHost { get; set; }
		public string DataPort { get; set; }
		public string DataPathPrefix { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class MetaDataAttribute : Attribute
	{
		public MetaDataAttribute(string name) { Name = name; }

		public string Name { get; }
		public string Resource { get; set; }
	}
}

namespace Android.Content
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public bool Enabled { get; set; }
		public bool Exported { get; set; }
		public string Name { get; set; }
		public string Permission { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ContentProviderAttribute : Attribute
	{
		public ContentProviderAttribute(string[] authorities) { Authorities = authorities; }

		public string[] Authorities { get; }
		public bool Exported { get; set; }
		public bool GrantUriPermissions { get; set; }
		public bool Syncable { get; set; }
	}
}
