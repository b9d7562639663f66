// Stand-in for the Android host: Android.Content. A Context hands out the host's services, resources and shared
// preferences and starts activities and services through AndroidHost; an Intent keeps its action, data, flags and extras.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using MediaStore = Android.Provider.MediaStore;

namespace Android.Content
{
	public class ActivityNotFoundException : Java.Lang.Throwable
	{
	}

	public enum FileCreationMode
	{
		Private = 0,
	}

	public class Context : Java.Lang.Object
	{
		public const string AccountService = "account";
		public const string AlarmService = "alarm";
		public const string AudioService = "audio";
		public const string BatteryService = "batterymanager";
		public const string ConnectivityService = "connectivity";
		public const string InputMethodService = "input_method";
		public const string LayoutInflaterService = "layout_inflater";
		public const string LocationService = "location";
		public const string NotificationService = "notification";

		public Context() { }
		public Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		public virtual Context ApplicationContext => (Context)AndroidHost.Application ?? this;
		public virtual Resources Resources => Resources.System;
		public virtual ContentResolver ContentResolver => ContentResolver.Instance;
		public virtual PackageManager PackageManager => PackageManager.Instance;
		public virtual string PackageName => AndroidHost.PackageName;

		public virtual Java.Lang.Object GetSystemService(string name) => AndroidHost.GetSystemService(name, this);

		public string GetString(int resId) => Resources.GetString(resId);
		public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);

		public Drawable GetDrawable(int id) => new Drawable { ResourceId = id };

		public Java.IO.File GetExternalFilesDir(string type) => Folder(Path.Combine("external-files", type ?? string.Empty));

		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

		/// <summary>
		/// The attribute set is not read, so every TypedArray lookup falls back to its default.
		/// </summary>
		public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => new TypedArray();

		public virtual void StartActivity(Intent intent) => AndroidHost.StartActivity(intent, this as Activity, -1, null);
		public void StartActivity(Type type) => StartActivity(new Intent(this, type));

		public virtual ComponentName StartService(Intent service) => AndroidHost.StartService(service);
		public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => AndroidHost.BindService(service, conn);
		/// <summary>
		/// Empty in this stub, so the connection stays bound, unlike Android, where UnbindService
		/// releases it.
		/// </summary>
		public virtual void UnbindService(IServiceConnection conn) { }
		public virtual ComponentName StartForegroundService(Intent service) => AndroidHost.StartService(service);
		public virtual bool StopService(Intent service) => AndroidHost.StopService(service);

		public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => AndroidHost.RegisterReceiver(receiver, filter);
		public virtual void UnregisterReceiver(BroadcastReceiver receiver) => AndroidHost.UnregisterReceiver(receiver);
		public virtual void SendBroadcast(Intent intent) => AndroidHost.SendBroadcast(intent);

		private static Java.IO.File Folder(string name)
		{
			var path = Path.Combine(AndroidHost.DataDirectory, name);
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}
	}

	public class ContextWrapper : Context
	{
		public ContextWrapper() { }
		public ContextWrapper(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
	}

	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 0x1,
		GrantWriteUriPermission = 0x2,
		ExcludeFromRecents = 0x800000,
		ClearTop = 0x4000000,
		NoHistory = 0x40000000,
		SingleTop = 0x20000000,
		NewTask = 0x10000000,
		NoAnimation = 0x10000,
		ResetTaskIfNeeded = 0x200000,
		ClearTask = 0x8000,
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
		public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionDial = "android.intent.action.DIAL";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionPick = "android.intent.action.PICK";
		public const string ActionSendto = "android.intent.action.SENDTO";
		public const string ActionTimeChanged = "android.intent.action.TIME_SET";
		public const string ActionTimezoneChanged = "android.intent.action.TIMEZONE_CHANGED";
		public const string ActionView = "android.intent.action.VIEW";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string CategoryOpenable = "android.intent.category.OPENABLE";
		public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		private Bundle _extras;
		private readonly List<string> _categories = new List<string>();

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, Type type) { ComponentType = type; }
		public Intent(Context packageContext, Java.Lang.Class cls) { ComponentType = cls.Type; }
		public Intent(Intent other)
		{
			Action = other.Action;
			Data = other.Data;
			Type = other.Type;
			Flags = other.Flags;
			ComponentType = other.ComponentType;
			Package = other.Package;
			ClipData = other.ClipData;
			_categories.AddRange(other._categories);
			if (other._extras != null)
				_extras = new Bundle(other._extras);
		}

		/// <summary>The class the intent names (activity, service or receiver); null for an implicit intent.</summary>
		public Type ComponentType { get; set; }
		public ComponentName Component => ComponentType == null ? null : new ComponentName(AndroidHost.PackageName, ComponentType.FullName);
		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; set; }
		public ActivityFlags Flags { get; set; }
		public string Package { get; set; }
		public ClipData ClipData { get; set; }
		public Bundle Extras => _extras;

		private Bundle ExtrasForWrite => _extras ?? (_extras = new Bundle());

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent AddCategory(string category) { _categories.Add(category); return this; }
		public Intent SetPackage(string packageName) { Package = packageName; return this; }
		public Intent SetComponent(ComponentName component) { ComponentType = component?.Type; return this; }

		/// <summary>
		/// Never returns null in this stub, unlike Android, which gives null when no activity
		/// matches the intent. QueryIntentActivities therefore always lists exactly one entry.
		/// </summary>
		public ComponentName ResolveActivity(PackageManager pm) => Component ?? new ComponentName(Package ?? "external", Action ?? "view");

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.PutExtra(ExtraIntent, target);
			chooser.PutExtra(ExtraTitle, title);
			return chooser;
		}

		public Intent PutExtra(string name, string value) { ExtrasForWrite.PutString(name, value); return this; }
		public Intent PutExtra(string name, bool value) { ExtrasForWrite.PutBoolean(name, value); return this; }
		public Intent PutExtra(string name, int value) { ExtrasForWrite.PutInt(name, value); return this; }
		public Intent PutExtra(string name, long value) { ExtrasForWrite.PutLong(name, value); return this; }
		public Intent PutExtra(string name, double value) { ExtrasForWrite.PutDouble(name, value); return this; }
		public Intent PutExtra(string name, float value) { ExtrasForWrite.PutFloat(name, value); return this; }
		public Intent PutExtra(string name, int[] value) { ExtrasForWrite.PutIntArray(name, value); return this; }
		public Intent PutExtra(string name, string[] value) { ExtrasForWrite.PutStringArray(name, value); return this; }
		public Intent PutExtra(string name, Bundle value) { ExtrasForWrite.PutBundle(name, value); return this; }
		public Intent PutExtra(string name, Java.Lang.Object value) { ExtrasForWrite.PutValue(name, value); return this; }
		public Intent PutExtras(Bundle extras) { ExtrasForWrite.PutAll(extras); return this; }

		public bool HasExtra(string name) => _extras?.ContainsKey(name) == true;
		public string GetStringExtra(string name) => _extras?.GetString(name);
		public bool GetBooleanExtra(string name, bool defaultValue) => _extras == null ? defaultValue : _extras.GetBoolean(name, defaultValue);
		public int GetIntExtra(string name, int defaultValue) => _extras == null ? defaultValue : _extras.GetInt(name, defaultValue);
		public int[] GetIntArrayExtra(string name) => _extras?.GetIntArray(name);
		public string[] GetStringArrayExtra(string name) => _extras?.GetStringArray(name);
		public Bundle GetBundleExtra(string name) => _extras?.GetBundle(name);
		public Java.Lang.Object GetParcelableExtra(string name) => _extras?.GetValue(name) as Java.Lang.Object;
		public Java.Lang.Object GetParcelableExtra(string name, Java.Lang.Class clazz) => GetParcelableExtra(name);
		public Java.Lang.Object GetSerializableExtra(string name) => _extras?.GetValue(name) as Java.Lang.Object;
		public Java.Lang.Object GetSerializableExtra(string name, Java.Lang.Class clazz) => GetSerializableExtra(name);

		public override string ToString() => $"Intent {{ act={Action} type={Type} cmp={ComponentType?.FullName} dat={Data} }}";
	}

	public class IntentFilter : Java.Lang.Object
	{
		private readonly List<string> _actions = new List<string>();

		public IntentFilter() { }
		public IntentFilter(string action) { _actions.Add(action); }

		public void AddAction(string action) => _actions.Add(action);
		public bool HasAction(string action) => _actions.Contains(action);
	}

	public sealed class ComponentName : Java.Lang.Object
	{
		public ComponentName(string packageName, string className) { PackageName = packageName; ClassName = className; }
		public ComponentName(Context context, Java.Lang.Class cls) : this(AndroidHost.PackageName, cls.Name) { Type = cls.Type; }
		public ComponentName(Context context, Type type) : this(AndroidHost.PackageName, type.FullName) { Type = type; }

		public string PackageName { get; }
		public string ClassName { get; }
		public Type Type { get; }
	}

	public sealed class ClipData : Java.Lang.Object
	{
		private readonly List<Item> _items = new List<Item>();

		public ClipData(string label, string[] mimeTypes, Item item) { _items.Add(item); }

		public int ItemCount => _items.Count;
		public Item GetItemAt(int index) => _items[index];

		public class Item : Java.Lang.Object
		{
			public Item(Android.Net.Uri uri) { Uri = uri; }

			public Android.Net.Uri Uri { get; }
		}
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		protected BroadcastReceiver() { }
		protected BroadcastReceiver(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		public abstract void OnReceive(Context context, Intent intent);
	}

	public sealed class ContentValues : Java.Lang.Object
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public void Put(string key, string value) => _values[key] = value;
		public void Put(string key, int value) => _values[key] = value;
		public void Put(string key, long value) => _values[key] = value;
		public void Put(string key, bool value) => _values[key] = value;
		public string GetAsString(string key) => _values.TryGetValue(key, out var value) ? value?.ToString() : null;
	}

	public static class ContentUris
	{
		public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) => Android.Net.Uri.Parse(contentUri.ToString().TrimEnd('/') + "/" + id);
	}

	public abstract class ContentProvider : Java.Lang.Object
	{
		public Context Context => AndroidHost.Application;

		public abstract bool OnCreate();
		public abstract ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder);
		public abstract string GetType(Android.Net.Uri uri);
		public abstract Android.Net.Uri Insert(Android.Net.Uri uri, ContentValues values);
		public abstract int Delete(Android.Net.Uri uri, string selection, string[] selectionArgs);
		public abstract int Update(Android.Net.Uri uri, ContentValues values, string selection, string[] selectionArgs);
	}

	/// <summary>Content URIs: "content://media/..." rows are the device's media store (files of its shared storage, added by
	/// Insert: _id, _display_name, mime_type, _data, _size); any other URI ("file", a file provider's) names a file of this
	/// machine by its path.</summary>
	public sealed class ContentResolver : Java.Lang.Object
	{
		public static ContentResolver Instance { get; } = new ContentResolver();

		private static readonly Dictionary<long, ContentValues> _media = new Dictionary<long, ContentValues>();

		public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(FilePath(uri));
		public Stream OpenOutputStream(Android.Net.Uri uri) => File.Create(FilePath(uri));

		/// <summary>
		/// Projection and sortOrder are ignored here, so the cursor always has the same five media
		/// columns. Android returns only the projected columns. Of the selections, only "_id=?" is
		/// honoured.
		/// </summary>
		public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			var row = MediaRow(uri, selection == "_id=?" ? selectionArgs?[0] : null);
			if (row == null)
				return null;
			var path = row.GetAsString(MediaStore.MediaColumns.Data);
			var columns = new[] { "_id", MediaStore.MediaColumns.DisplayName, MediaStore.MediaColumns.MimeType, MediaStore.MediaColumns.Data, MediaStore.MediaColumns.Size };
			return new RowCursor(columns, columns.Select(c => c == MediaStore.MediaColumns.Size ? (File.Exists(path) ? new FileInfo(path).Length.ToString() : "0") : row.GetAsString(c)).ToArray());
		}

		public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values)
		{
			if (url.Authority != "media")
				return null;
			var folder = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, values.GetAsString(MediaStore.MediaColumns.RelativePath) ?? Android.OS.Environment.DirectoryPictures);
			Directory.CreateDirectory(folder);
			lock (_media)
			{
				var id = _media.Count == 0 ? 1 : _media.Keys.Max() + 1;
				var row = new ContentValues();
				row.Put("_id", id);
				row.Put(MediaStore.MediaColumns.DisplayName, values.GetAsString(MediaStore.MediaColumns.DisplayName));
				row.Put(MediaStore.MediaColumns.MimeType, values.GetAsString(MediaStore.MediaColumns.MimeType));
				row.Put(MediaStore.MediaColumns.Data, Path.Combine(folder, values.GetAsString(MediaStore.MediaColumns.DisplayName)));
				_media[id] = row;
				return ContentUris.WithAppendedId(url, id);
			}
		}

		public int Delete(Android.Net.Uri url, string where, string[] selectionArgs)
		{
			var row = MediaRow(url, null);
			if (row == null)
				return 0;
			lock (_media)
				_media.Remove(long.Parse(row.GetAsString("_id")));
			File.Delete(row.GetAsString(MediaStore.MediaColumns.Data));
			return 1;
		}

		/// <summary>The media store's row that the URI (or the id selected) names, if any.</summary>
		private static ContentValues MediaRow(Android.Net.Uri uri, string selectedId)
		{
			if (uri.Authority != "media" || !long.TryParse(selectedId ?? uri.LastPathSegment, out var id))
				return null;
			lock (_media)
				return _media.TryGetValue(id, out var row) ? row : null;
		}

		private static string FilePath(Android.Net.Uri uri) => MediaRow(uri, null)?.GetAsString(MediaStore.MediaColumns.Data) ?? uri.Path;

		/// <summary>One row of named columns.</summary>
		private sealed class RowCursor : Java.Lang.Object, ICursor
		{
			private readonly string[] _columns;
			private readonly string[] _values;

			public RowCursor(string[] columns, string[] values) { _columns = columns; _values = values; }

			public bool MoveToFirst() => true;
			public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);
			public string[] GetColumnNames() => _columns;
			public string GetString(int columnIndex) => _values[columnIndex];
			public long GetLong(int columnIndex) => long.TryParse(_values[columnIndex], out var value) ? value : 0;
			public void Dispose() { }
		}

		private static readonly Dictionary<(string Account, string Authority), bool> _syncAutomatically = new Dictionary<(string, string), bool>();
		private static readonly Dictionary<(string Account, string Authority), int> _syncable = new Dictionary<(string, string), int>();

		public static bool GetSyncAutomatically(Android.Accounts.Account account, string authority)
		{
			lock (_syncAutomatically)
				return _syncAutomatically.TryGetValue((account.Name, authority), out var sync) && sync;
		}

		public static void SetSyncAutomatically(Android.Accounts.Account account, string authority, bool sync)
		{
			lock (_syncAutomatically)
				_syncAutomatically[(account.Name, authority)] = sync;
		}

		public static void SetIsSyncable(Android.Accounts.Account account, string authority, int syncable)
		{
			lock (_syncable)
				_syncable[(account.Name, authority)] = syncable;
		}
	}

	public interface ISharedPreferences
	{
		bool Contains(string key);
		string GetString(string key, string defValue);
		bool GetBoolean(string key, bool defValue);
		int GetInt(string key, int defValue);
		long GetLong(string key, long defValue);
		float GetFloat(string key, float defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutLong(string key, long value);
		ISharedPreferencesEditor PutFloat(string key, float value);
		ISharedPreferencesEditor Remove(string key);
		ISharedPreferencesEditor Clear();
		bool Commit();
		void Apply();
	}

	/// <summary>Shared preferences kept in memory and written to &lt;data directory&gt;/shared_prefs/&lt;name&gt;.json.</summary>
	public sealed class SharedPreferences : ISharedPreferences
	{
		private static readonly Dictionary<string, SharedPreferences> _all = new Dictionary<string, SharedPreferences>();
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
		private readonly string _file;

		private SharedPreferences(string name)
		{
			_file = Path.Combine(AndroidHost.DataDirectory, "shared_prefs", name + ".json");
			if (!File.Exists(_file))
				return;
			foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(_file)))
			{
				var kind = pair.Value.GetProperty("t").GetString();
				var value = pair.Value.GetProperty("v");
				_values[pair.Key] = kind == "bool" ? value.GetBoolean() : kind == "int" ? value.GetInt32() : kind == "long" ? value.GetInt64()
					: kind == "float" ? value.GetSingle() : (object)value.GetString();
			}
		}

		public static SharedPreferences Get(string name)
		{
			lock (_all)
			{
				if (!_all.TryGetValue(name, out var preferences))
					_all[name] = preferences = new SharedPreferences(name);
				return preferences;
			}
		}

		public bool Contains(string key) { lock (_values) return _values.ContainsKey(key); }
		public string GetString(string key, string defValue) => Read(key, defValue);
		public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
		public int GetInt(string key, int defValue) => Read(key, defValue);
		public long GetLong(string key, long defValue) => Read(key, defValue);
		public float GetFloat(string key, float defValue) => Read(key, defValue);
		public ISharedPreferencesEditor Edit() => new Editor(this);

		private T Read<T>(string key, T defValue)
		{
			lock (_values)
				return key != null && _values.TryGetValue(key, out var value) && value is T t ? t : defValue;
		}

		private void Write(Dictionary<string, object> changes, HashSet<string> removed, bool clear)
		{
			lock (_values)
			{
				if (clear)
					_values.Clear();
				foreach (var key in removed)
					_values.Remove(key);
				foreach (var pair in changes)
					_values[pair.Key] = pair.Value;
				var file = _values.ToDictionary(p => p.Key, p => new Dictionary<string, object>
				{
					["t"] = p.Value is bool ? "bool" : p.Value is int ? "int" : p.Value is long ? "long" : p.Value is float ? "float" : "string",
					["v"] = p.Value,
				});
				Directory.CreateDirectory(Path.GetDirectoryName(_file));
				File.WriteAllText(_file, JsonSerializer.Serialize(file));
			}
		}

		private sealed class Editor : ISharedPreferencesEditor
		{
			private readonly SharedPreferences _owner;
			private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
			private readonly HashSet<string> _removed = new HashSet<string>();
			private bool _clear;

			public Editor(SharedPreferences owner) { _owner = owner; }

			public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
			public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
			public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
			public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);
			public ISharedPreferencesEditor Remove(string key) { _removed.Add(key); return this; }
			public ISharedPreferencesEditor Clear() { _clear = true; return this; }
			public bool Commit() { _owner.Write(_changes, _removed, _clear); return true; }
			/// <summary>
			/// Writes to the file at once through Commit in this stub, unlike Android, where Apply
			/// writes to disk in the background. Commit here always returns true.
			/// </summary>
			public void Apply() => Commit();

			private ISharedPreferencesEditor Put(string key, object value)
			{
				if (value == null)
					_removed.Add(key);
				else
					_changes[key] = value;
				return this;
			}
		}
	}

	public interface IDialogInterface : IDisposable
	{
		void Dismiss();
		void Cancel();
	}

	public interface IDialogInterfaceOnClickListener
	{
		void OnClick(IDialogInterface dialog, int which);
	}

	public interface IDialogInterfaceOnCancelListener
	{
		void OnCancel(IDialogInterface dialog);
	}

	public interface IDialogInterfaceOnDismissListener
	{
		void OnDismiss(IDialogInterface dialog);
	}

	public interface IDialogInterfaceOnKeyListener
	{
		bool OnKey(IDialogInterface dialog, Android.Views.Keycode keyCode, Android.Views.KeyEvent e);
	}

	public enum DialogButtonType
	{
		Positive = -1,
		Negative = -2,
		Neutral = -3,
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }

		public int Which { get; }
	}

	public class DialogMultiChoiceClickEventArgs : DialogClickEventArgs
	{
		public DialogMultiChoiceClickEventArgs(int which, bool isChecked) : base(which) { IsChecked = isChecked; }

		public bool IsChecked { get; }
	}

	[Flags]
	public enum Bind
	{
		AutoCreate = 1,
	}

	public interface IServiceConnection
	{
		void OnServiceConnected(ComponentName name, IBinder service);
		void OnServiceDisconnected(ComponentName name);
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400,
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
		SingleTask = 2,
		SingleInstance = 3,
	}

	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1,
	}

	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}

	[Flags]
	public enum PackageInfoFlags
	{
		Activities = 1,
		MetaData = 128,
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public string VersionName { get; set; }
		public int VersionCode { get; set; }
	}

	public class ResolveInfo : Java.Lang.Object
	{
	}

	/// <summary>Knows the app's own package (name and version from AndroidHost); every permission is granted.</summary>
	public class PackageManager : Java.Lang.Object
	{
		public static PackageManager Instance { get; } = new PackageManager();

		public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { PackageName = packageName, VersionName = AndroidHost.VersionName, VersionCode = AndroidHost.VersionCode };
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => GetPackageInfo(packageName, (int)flags);
		public Resources GetResourcesForApplication(string packageName) => Resources.System;
		public IList<ResolveInfo> QueryIntentActivities(Intent intent, int flags) => intent.ResolveActivity(this) == null ? new List<ResolveInfo>() : new List<ResolveInfo> { new ResolveInfo() };
		public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => QueryIntentActivities(intent, (int)flags);
	}
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		public static Resources System { get; } = new Resources();

		public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
		public Configuration Configuration { get; } = new Configuration();

		/// <summary>
		/// An unknown id gives an empty string in this stub, unlike Android, which throws
		/// Resources.NotFoundException.
		/// </summary>
		public string GetString(int id) => ResourceTable.GetString(id) ?? string.Empty;
		public string GetString(int id, params Java.Lang.Object[] formatArgs) => JavaFormat(GetString(id), formatArgs.Select(a => (object)a?.ToString()).ToArray());
		public string GetString(int id, params object[] formatArgs) => JavaFormat(GetString(id), formatArgs);
		public string[] GetStringArray(int id) => ResourceTable.GetStringArray(id);
		public int GetColor(int id) => ResourceTable.GetColor(id);
		public int GetColor(int id, Theme theme) => ResourceTable.GetColor(id);
		public int GetDimensionPixelSize(int id) => ResourceTable.GetDimensionPixelSize(id);
		public Drawable GetDrawable(int id) => new Drawable { ResourceId = id };
		public string GetResourceName(int resid) => AndroidHost.PackageName + ":" + ResourceTable.GetTypeName(resid) + "/" + ResourceTable.GetName(resid);
		public string GetResourceEntryName(int resid) => ResourceTable.GetName(resid);

		/// <summary>Java's %s, %d, %1$s ... as .NET composite formatting.</summary>
		private static string JavaFormat(string format, object[] args)
		{
			var next = 0;
			return global::System.Text.RegularExpressions.Regex.Replace(format, @"%(?:(\d+)\$)?[-#+ 0,(]*\d*(?:\.\d+)?([sdfx%])", m =>
			{
				if (m.Groups[2].Value == "%")
					return "%";
				var index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
				return index < args.Length ? Convert.ToString(args[index], global::System.Globalization.CultureInfo.CurrentCulture) : m.Value;
			});
		}

		public sealed class Theme : Java.Lang.Object
		{
		}
	}

	public class Configuration : Java.Lang.Object
	{
		public Java.Util.Locale Locale => Java.Util.Locale.Default;
		public LocaleList Locales => new LocaleList(Java.Util.Locale.Default);
	}

	public sealed class TypedArray : Java.Lang.Object
	{
		/// <summary>
		/// Always returns defValue in this stub, unlike Android, which returns the attribute's
		/// value when it is set.
		/// </summary>
		public bool GetBoolean(int index, bool defValue) => defValue;
		public void Recycle() { }
	}

	public class ColorStateList : Java.Lang.Object
	{
		public ColorStateList(int[][] states, int[] colors) { Colors = colors; }

		public int[] Colors { get; }

		public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(new[] { new int[0] }, new[] { color.ToArgb() });
	}
}
