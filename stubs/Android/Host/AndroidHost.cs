// Stand-in for the Android host: the host's own state and entry points for the device program. It holds the
// application, the activity stack, the shown dialogs and toasts, started services, registered receivers,
// notifications and alarms, and runs activity starts and finishes (with their lifecycle) on the main looper; the
// device's other apps answer a file, gallery or camera request with the file the device program picks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Runtime
{
	/// <summary>How a device program drives the host, on one thread (the main thread):
	/// ResourceTable.Load(R.txt, res folder); set PackageName and DataDirectory; Start(the app's Application);
	/// Launch(the launcher activity); then after each command RunUntilIdle() and print CurrentActivity.Window.DecorView,
	/// Dialogs, CurrentActivity.Menu, Toasts. Commands act on views (View.PerformClick, TextView.Text = ..., SearchView.SetQuery,
	/// RecyclerView.PerformRowClick, Spinner.SetSelection, ...) and on the host (PressBack, NavigateUp, SelectMenuItem).
	/// An exception thrown by the app's work comes out of RunPending / RunUntilIdle.</summary>
	public static class AndroidHost
	{
		private static readonly List<Activity> _activities = new List<Activity>();
		private static readonly List<Dialog> _dialogs = new List<Dialog>();
		private static readonly List<Toast> _toasts = new List<Toast>();
		private static readonly List<Intent> _externalIntents = new List<Intent>();
		private static readonly Dictionary<Type, Service> _services = new Dictionary<Type, Service>();
		private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> _receivers = new List<(BroadcastReceiver, IntentFilter)>();
		private static readonly Dictionary<string, Java.Lang.Object> _systemServices = new Dictionary<string, Java.Lang.Object>();
		private static int _startId;

		/// <summary>The app's package name (from the manifest), as Context.PackageName gives it.</summary>
		public static string PackageName { get; set; } = "app";
		public static string VersionName { get; set; } = "1.0";
		public static int VersionCode { get; set; } = 1;

		/// <summary>Where files, cache, external storage and shared preferences are kept.</summary>
		public static string DataDirectory { get; set; } = Path.Combine(Path.GetTempPath(), "android-host");

		/// <summary>Where the Android log sink writes (nothing by default).</summary>
		public static TextWriter LogOutput { get; set; } = TextWriter.Null;

		public static Application Application { get; private set; }

		/// <summary>The activity stack, bottom first.</summary>
		public static IReadOnlyList<Activity> Activities { get { lock (_activities) return _activities.ToList(); } }

		/// <summary>The activity on top, not finishing.</summary>
		public static Activity CurrentActivity { get { lock (_activities) return _activities.LastOrDefault(a => !a.IsFinishing) ?? _activities.LastOrDefault(); } }

		/// <summary>The dialogs shown now, the top one last.</summary>
		public static IReadOnlyList<Dialog> Dialogs { get { lock (_dialogs) return _dialogs.ToList(); } }

		/// <summary>Every toast shown, the last one last.</summary>
		public static IReadOnlyList<Toast> Toasts { get { lock (_toasts) return _toasts.ToList(); } }
		public static string LastToast => Toasts.LastOrDefault()?.Text;

		/// <summary>Intents started that name no class of the app (view a URL, dial, pick a file, ...).</summary>
		public static IReadOnlyList<Intent> ExternalIntents { get { lock (_externalIntents) return _externalIntents.ToList(); } }

		/// <summary>A file of this machine that the device's other apps answer the next file, gallery or camera request with, as
		/// the user picks it there (null: such a request is cancelled).</summary>
		public static string NextPickedFile { get; set; }

		/// <summary>The popup menu shown now, if any.</summary>
		public static PopupMenu ShownPopupMenu { get; internal set; }

		public static IReadOnlyCollection<Service> Services { get { lock (_services) return _services.Values.ToList(); } }
		public static Dictionary<int, Notification> Notifications { get; } = new Dictionary<int, Notification>();
		public static Dictionary<string, NotificationChannel> NotificationChannels { get; } = new Dictionary<string, NotificationChannel>();
		public static List<(AlarmType Type, long TriggerAt, long Interval, PendingIntent Operation)> Alarms { get; } = new List<(AlarmType, long, long, PendingIntent)>();

		/// <summary>Makes the calling thread the main thread and creates the application (OnCreate runs now).</summary>
		public static void Start(Application application)
		{
			Looper.PrepareMainLooper();
			Directory.CreateDirectory(DataDirectory);
			Application = application ?? new Application();
			Application.Context = Application;
			Application.OnCreate();
		}

		/// <summary>Starts an activity as the launcher does; it runs when the main looper is pumped.</summary>
		public static void Launch(Type activityType)
		{
			var intent = new Intent(Application, activityType).SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
			StartActivity(intent, null, -1, null);
		}

		/// <summary>Posts work to the main thread.</summary>
		public static void Post(Action action) => Looper.MainLooper.Post(action);

		private static long Now(AlarmType type) => type == AlarmType.ElapsedRealtime || type == AlarmType.ElapsedRealtimeWakeup
			? SystemClock.ElapsedRealtime()
			: DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

		private static long MillisUntilNextAlarm()
		{
			lock (Alarms)
				return Alarms.Count == 0 ? long.MaxValue : Alarms.Min(a => Math.Max(0, a.TriggerAt - Now(a.Type)));
		}

		/// <summary>Sends the alarms that have come due (a repeating one is set again for its next time), then runs the
		/// main thread's due work; returns how many items ran.</summary>
		public static int RunPending()
		{
			var due = new List<PendingIntent>();
			lock (Alarms)
			{
				for (var i = Alarms.Count - 1; i >= 0; i--)
				{
					var alarm = Alarms[i];
					var now = Now(alarm.Type);
					if (alarm.TriggerAt > now)
						continue;
					due.Add(alarm.Operation);
					if (alarm.Interval > 0)
						Alarms[i] = (alarm.Type, alarm.TriggerAt + alarm.Interval * ((now - alarm.TriggerAt) / alarm.Interval + 1), alarm.Interval, alarm.Operation);
					else
						Alarms.RemoveAt(i);
				}
			}
			foreach (var operation in due)
				operation.Send();
			return due.Count + Looper.MainLooper.RunPending();
		}

		/// <summary>Runs the main thread's work until none has come due for quietMillis (or timeoutMillis have passed):
		/// lets the app settle after a command, including awaited network calls.</summary>
		public static void RunUntilIdle(int quietMillis = 300, int timeoutMillis = 10000)
		{
			var end = System.Environment.TickCount64 + timeoutMillis;
			while (System.Environment.TickCount64 < end)
			{
				if (RunPending() > 0)
					continue;
				var wait = Math.Min(quietMillis, Math.Max(0, end - System.Environment.TickCount64));
				var untilAlarm = MillisUntilNextAlarm();
				if (untilAlarm < wait)
				{
					Looper.MainLooper.WaitForWork((int)untilAlarm);
					continue;
				}
				if (!Looper.MainLooper.WaitForWork((int)wait))
					return;
			}
		}

		public static void StartActivity(Intent intent, Activity caller, int requestCode, Action<Result, Intent> onResult)
		{
			if (onResult == null && caller != null && requestCode >= 0)
				onResult = (result, data) => caller.PerformActivityResult(requestCode, result, data);
			if (intent.ComponentType == null || !typeof(Activity).IsAssignableFrom(intent.ComponentType))
			{
				lock (_externalIntents)
					_externalIntents.Add(intent);
				if (onResult != null)
				{
					var (result, data) = AnswerFromOtherApp(intent);
					Post(() => onResult(result, data));
				}
				return;
			}
			Post(() => LaunchNow(intent, onResult));
		}

		/// <summary>What the other app answers: a file request (GET_CONTENT), the gallery (PICK) or the camera (IMAGE_CAPTURE),
		/// also behind a chooser, gets NextPickedFile as Android's apps give it (the documents provider's URI of the file put in
		/// Download, the media store's URI of the file put in Pictures, or the photo written to the output URI the app passed);
		/// anything else is cancelled.</summary>
		private static (Result, Intent) AnswerFromOtherApp(Intent intent)
		{
			var target = intent.Action == Intent.ActionChooser ? intent.GetParcelableExtra(Intent.ExtraIntent) as Intent ?? intent : intent;
			var file = NextPickedFile;
			if (file == null || target.Action != Intent.ActionGetContent && target.Action != Intent.ActionPick && target.Action != Android.Provider.MediaStore.ActionImageCapture)
				return (Result.Canceled, null);
			NextPickedFile = null;
			var name = Path.GetFileName(file);
			if (target.Action == Intent.ActionGetContent)
			{
				var download = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Download");
				Directory.CreateDirectory(download);
				File.Copy(file, Path.Combine(download, name), true);
				return (Result.Ok, new Intent().SetData(Android.Net.Uri.Parse("content://com.android.externalstorage.documents/document/" + System.Uri.EscapeDataString("primary:Download/" + name))));
			}
			var output = target.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
			var uri = output;
			if (uri == null)
			{
				var values = new ContentValues();
				values.Put(Android.Provider.MediaStore.MediaColumns.DisplayName, name);
				values.Put(Android.Provider.MediaStore.MediaColumns.MimeType, Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(name).TrimStart('.')));
				values.Put(Android.Provider.MediaStore.MediaColumns.RelativePath, Android.OS.Environment.DirectoryPictures);
				uri = ContentResolver.Instance.Insert(Android.Provider.MediaStore.Images.Media.ExternalContentUri, values);
			}
			using (var source = File.OpenRead(file))
			using (var destination = ContentResolver.Instance.OpenOutputStream(uri))
				source.CopyTo(destination);
			return (Result.Ok, output == null ? new Intent().SetData(uri) : null);
		}

		private static void LaunchNow(Intent intent, Action<Result, Intent> onResult)
		{
			var type = intent.ComponentType;
			var attribute = type.GetCustomAttribute<ActivityAttribute>();
			var top = CurrentActivity;
			if (intent.Flags.HasFlag(ActivityFlags.ClearTask) && intent.Flags.HasFlag(ActivityFlags.NewTask))
			{
				foreach (var activity in Activities)
					Destroy(activity, false);
				top = null;
			}
			var existing = Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
			var singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop) || attribute?.LaunchMode == Content.PM.LaunchMode.SingleTop;
			var reuse = existing != null && (existing == top && singleTop || intent.Flags.HasFlag(ActivityFlags.ClearTop)
				|| attribute?.LaunchMode == Content.PM.LaunchMode.SingleTask || attribute?.LaunchMode == Content.PM.LaunchMode.SingleInstance);
			if (reuse)
			{
				foreach (var above in Activities.SkipWhile(a => a != existing).Skip(1).Reverse())
					Destroy(above, false);
				existing.PerformNewIntent(intent);
				if (existing.State != Activity.LifeState.Resumed)
					Resume(existing, null);
				return;
			}
			var created = (Activity)Activator.CreateInstance(type, true);
			created.Intent = intent;
			created.ResultTarget = onResult;
			if (top != null && top.State == Activity.LifeState.Resumed)
				top.PerformPause();
			lock (_activities)
				_activities.Add(created);
			created.PerformCreate(null);
			if (created.IsFinishing)
				return;
			created.PerformStart();
			created.PerformResume();
			BuildOptionsMenu(created);
			if (top != null && top.State == Activity.LifeState.Paused)
			{
				top.PerformStop();
				if (top.Intent?.Flags.HasFlag(ActivityFlags.NoHistory) == true)
					Destroy(top, false);
			}
		}

		public static void FinishActivity(Activity activity)
		{
			if (activity.IsFinishing)
				return;
			activity.IsFinishing = true;
			Post(() => Destroy(activity, true));
		}

		public static void FinishAll()
		{
			foreach (var activity in Activities)
				FinishActivity(activity);
		}

		private static void Destroy(Activity activity, bool resumeNext)
		{
			activity.IsFinishing = true;
			if (activity.State == Activity.LifeState.Destroyed)
				return;
			if (activity.State == Activity.LifeState.Resumed)
				activity.PerformPause();
			if (activity.State == Activity.LifeState.Paused || activity.State == Activity.LifeState.Started)
				activity.PerformStop();
			activity.PerformDestroy();
			lock (_activities)
				_activities.Remove(activity);
			lock (_dialogs)
				_dialogs.RemoveAll(d => d.Context == activity);
			var next = CurrentActivity;
			Action deliver = () => activity.ResultTarget?.Invoke(activity.ResultCode, activity.ResultData);
			if (resumeNext && next != null && next.State != Activity.LifeState.Resumed)
				Resume(next, deliver);
			else
				deliver();
		}

		private static void Resume(Activity activity, Action beforeResume)
		{
			if (activity.State == Activity.LifeState.Stopped)
			{
				activity.PerformStart();
			}
			beforeResume?.Invoke();
			activity.PerformResume();
			BuildOptionsMenu(activity);
		}

		/// <summary>Builds the activity's options menu: the activity's items, then those of its fragments.</summary>
		public static void BuildOptionsMenu(Activity activity)
		{
			if (activity.State != Activity.LifeState.Resumed)
				return;
			var menu = new Menu(activity);
			var show = activity.OnCreateOptionsMenu(menu);
			activity.DispatchCreateOptionsMenu(menu);
			activity.OnPrepareOptionsMenu(menu);
			activity.OptionsMenu = show || menu.Size() > 0 ? menu : null;
		}

		/// <summary>Selects an item of the current activity's options menu, as a tap on it; false when the menu has no such
		/// enabled and visible item (whether a screen handled the tap is the app's business).</summary>
		public static bool SelectMenuItem(int itemId)
		{
			var activity = CurrentActivity;
			var item = activity?.OptionsMenu?.FindItem(itemId);
			if (item == null || !item.IsEnabled || !item.IsVisible)
				return false;
			if (!activity.OnOptionsItemSelected(item))
				activity.DispatchOptionsItemSelected(item);
			return true;
		}

		/// <summary>The up (home) button of the action bar.</summary>
		public static bool NavigateUp()
		{
			var activity = CurrentActivity;
			if (activity == null)
				return false;
			var toolbar = (activity as AndroidX.AppCompat.App.AppCompatActivity)?.SupportActionBar.Toolbar;
			if (toolbar != null && toolbar.HasNavigationHandler)
			{
				toolbar.PerformNavigationClick();
				return true;
			}
			var home = new MenuItem(activity, Android.Resource.Id.Home, "home");
			if (activity.OnOptionsItemSelected(home) || activity.DispatchOptionsItemSelected(home))
				return true;
			return activity is AndroidX.AppCompat.App.AppCompatActivity compat ? compat.OnSupportNavigateUp() : activity.OnNavigateUp();
		}

		/// <summary>The back key: the top dialog first, then the current activity.</summary>
		public static void PressBack()
		{
			var dialog = Dialogs.LastOrDefault();
			if (dialog != null)
				dialog.PressBack();
			else
				CurrentActivity?.OnBackPressed();
		}

		internal static void AddDialog(Dialog dialog)
		{
			lock (_dialogs)
				if (!_dialogs.Contains(dialog))
					_dialogs.Add(dialog);
		}

		internal static void RemoveDialog(Dialog dialog)
		{
			lock (_dialogs)
				_dialogs.Remove(dialog);
		}

		internal static void AddToast(Toast toast)
		{
			lock (_toasts)
				_toasts.Add(toast);
		}

		public static void ClearToasts()
		{
			lock (_toasts)
				_toasts.Clear();
		}

		public static ComponentName StartService(Intent intent)
		{
			var type = intent.ComponentType;
			if (type == null)
				return null;
			Post(() => RunningService(type).OnStartCommand(intent, 0, ++_startId));
			return intent.Component;
		}

		public static bool BindService(Intent intent, IServiceConnection connection)
		{
			var type = intent.ComponentType;
			if (type == null)
				return false;
			Post(() => connection.OnServiceConnected(intent.Component, RunningService(type).OnBind(intent)));
			return true;
		}

		/// <summary>The service of that class, created (with OnCreate) if it is not running; called on the main thread.</summary>
		private static Service RunningService(Type type)
		{
			Service service;
			lock (_services)
			{
				if (_services.TryGetValue(type, out service))
					return service;
				_services[type] = service = (Service)Activator.CreateInstance(type, true);
			}
			service.OnCreate();
			return service;
		}

		public static bool StopService(Intent intent)
		{
			Service service;
			lock (_services)
				_services.TryGetValue(intent.ComponentType ?? typeof(void), out service);
			if (service == null)
				return false;
			StopService(service);
			return true;
		}

		internal static void StopService(Service service)
		{
			Post(() =>
			{
				lock (_services)
					if (!_services.Remove(service.GetType()))
						return;
				service.OnDestroy();
				service.StopForeground(true);
			});
		}

		public static Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (_receivers)
				_receivers.Add((receiver, filter));
			return null;
		}

		public static void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (_receivers)
				_receivers.RemoveAll(r => r.Receiver == receiver);
		}

		/// <summary>Delivers a broadcast: to the class it names, else to the registered receivers and the app's
		/// [BroadcastReceiver] classes whose [IntentFilter] has the action.</summary>
		public static void SendBroadcast(Intent intent)
		{
			Post(() =>
			{
				var targets = new List<BroadcastReceiver>();
				if (intent.ComponentType != null)
					targets.Add((BroadcastReceiver)Activator.CreateInstance(intent.ComponentType, true));
				else
				{
					lock (_receivers)
						targets.AddRange(_receivers.Where(r => r.Filter.HasAction(intent.Action)).Select(r => r.Receiver));
					var declared = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(SafeTypes)
						.Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract
							&& t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)));
					targets.AddRange(declared.Select(t => (BroadcastReceiver)Activator.CreateInstance(t, true)));
				}
				foreach (var receiver in targets)
					receiver.OnReceive(Application, intent);
			});
		}

		internal static IEnumerable<Type> SafeTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null);
			}
		}

		internal static Java.Lang.Object GetSystemService(string name, Context context)
		{
			if (name == Context.LayoutInflaterService)
				return new LayoutInflater(context);
			lock (_systemServices)
			{
				if (_systemServices.TryGetValue(name, out var service))
					return service;
				switch (name)
				{
					case Context.InputMethodService: service = new Android.Views.InputMethods.InputMethodManager(); break;
					case Context.NotificationService: service = new NotificationManager(); break;
					case Context.AlarmService: service = new AlarmManager(); break;
					case Context.LocationService: service = new Android.Locations.LocationManager(); break;
					case Context.ConnectivityService: service = new Android.Net.ConnectivityManager(); break;
					case Context.AudioService: service = new Android.Media.AudioManager(); break;
					case Context.BatteryService: service = new BatteryManager(); break;
					case Context.AccountService: service = new Android.Accounts.AccountManager(); break;
				}
				if (service != null)
					_systemServices[name] = service;
				return service;
			}
		}
	}
}
