// Stand-in for the Android host: Android.OS. The main looper is a plain queue of work on one main thread, which the
// device program pumps (Looper.MainLooper.RunPending() or Loop()); Handler posts to it; Bundle keeps its values.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
	public sealed class Looper : Java.Lang.Object
	{
		private readonly object _lock = new object();
		private readonly List<(long Due, long Order, Action Work)> _queue = new List<(long, long, Action)>();
		private long _order;
		private bool _quit;

		private Looper() { }

		public static Looper MainLooper { get; } = new Looper();

		/// <summary>The thread that runs the posted work (set by PrepareMainLooper).</summary>
		public Thread Thread { get; private set; }

		public bool IsCurrentThread => Thread.CurrentThread == Thread;

		public static Looper MyLooper() => MainLooper.IsCurrentThread ? MainLooper : null;

		/// <summary>Makes the calling thread the main thread, with a synchronization context that posts to this looper.</summary>
		public static void PrepareMainLooper()
		{
			MainLooper.Thread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(MainLooper));
		}

		public void Post(Action work, long delayMillis = 0)
		{
			lock (_lock)
			{
				_queue.Add((System.Environment.TickCount64 + Math.Max(0, delayMillis), _order++, work));
				Monitor.PulseAll(_lock);
			}
		}

		/// <summary>True when no work is due now.</summary>
		public bool IsIdle
		{
			get
			{
				lock (_lock)
					return !_queue.Any(m => m.Due <= System.Environment.TickCount64);
			}
		}

		/// <summary>Milliseconds until the next delayed work is due, or -1 when nothing waits.</summary>
		public long NextDueIn
		{
			get
			{
				lock (_lock)
					return _queue.Count == 0 ? -1 : Math.Max(0, _queue.Min(m => m.Due) - System.Environment.TickCount64);
			}
		}

		/// <summary>Runs the work that is due now, including work posted meanwhile; returns how many ran.</summary>
		public int RunPending()
		{
			var count = 0;
			while (TryTake(out var work))
			{
				work();
				count++;
			}
			return count;
		}

		/// <summary>Waits until some work is due (true) or the time is up (false).</summary>
		public bool WaitForWork(int millisecondsTimeout)
		{
			var end = System.Environment.TickCount64 + millisecondsTimeout;
			lock (_lock)
			{
				while (true)
				{
					if (_queue.Any(m => m.Due <= System.Environment.TickCount64))
						return true;
					var left = end - System.Environment.TickCount64;
					if (left <= 0)
						return false;
					var next = NextDueIn;
					Monitor.Wait(_lock, (int)Math.Min(left, next < 0 ? left : Math.Max(1, next)));
				}
			}
		}

		/// <summary>Runs the posted work as it comes due, until Quit.</summary>
		public void Loop()
		{
			while (true)
			{
				Action work;
				lock (_lock)
				{
					if (_quit)
						return;
					if (!TryTake(out work))
					{
						var wait = NextDueIn;
						Monitor.Wait(_lock, wait < 0 ? Timeout.Infinite : (int)Math.Min(wait, int.MaxValue));
						continue;
					}
				}
				work();
			}
		}

		public void Quit()
		{
			lock (_lock)
			{
				_quit = true;
				Monitor.PulseAll(_lock);
			}
		}

		private bool TryTake(out Action work)
		{
			lock (_lock)
			{
				var now = System.Environment.TickCount64;
				var due = _queue.Where(m => m.Due <= now).OrderBy(m => m.Due).ThenBy(m => m.Order).ToList();
				if (due.Count == 0)
				{
					work = null;
					return false;
				}
				_queue.Remove(due[0]);
				work = due[0].Work;
				return true;
			}
		}
	}

	/// <summary>Sends the continuations of awaits on the main thread back to the main looper, as on a device.</summary>
	public sealed class LooperSynchronizationContext : SynchronizationContext
	{
		private readonly Looper _looper;

		public LooperSynchronizationContext(Looper looper) { _looper = looper; }

		public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

		public override void Send(SendOrPostCallback d, object state)
		{
			if (_looper.IsCurrentThread)
			{
				d(state);
				return;
			}
			using (var done = new ManualResetEventSlim())
			{
				_looper.Post(() => { try { d(state); } finally { done.Set(); } });
				done.Wait();
			}
		}

		public override SynchronizationContext CreateCopy() => this;
	}

	public class Handler : Java.Lang.Object
	{
		private readonly Looper _looper;

		/// <summary>
		/// On a thread without a looper this falls back to the main looper, where Android's
		/// parameterless Handler throws.
		/// </summary>
		public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper) { }
		public Handler(Looper looper) { _looper = looper; }

		public bool Post(Action action)
		{
			_looper.Post(action);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			_looper.Post(action, delayMillis);
			return true;
		}
	}

	/// <summary>A Bundle keeps its values by key.</summary>
	public sealed class Bundle : Java.Lang.Object
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public Bundle() { }
		public Bundle(Bundle other)
		{
			if (other != null)
				foreach (var pair in other._values)
					_values[pair.Key] = pair.Value;
		}

		public bool ContainsKey(string key) => _values.ContainsKey(key);
		public ICollection<string> KeySet() => _values.Keys.ToList();
		public void PutAll(Bundle other) { foreach (var pair in other._values) _values[pair.Key] = pair.Value; }

		public Java.Lang.Object Get(string key)
		{
			if (!_values.TryGetValue(key, out var value) || value == null)
				return null;
			if (value is Java.Lang.Object o)
				return o;
			if (value is string s)
				return new Java.Lang.String(s);
			if (value is bool b)
				return new Java.Lang.Boolean(b);
			return new Java.Lang.String(value.ToString());
		}

		/// <summary>The stored value as it was put (for the host and the device program).</summary>
		public object GetValue(string key) => _values.TryGetValue(key, out var value) ? value : null;
		internal void PutValue(string key, object value) => _values[key] = value;

		public void PutString(string key, string value) => _values[key] = value;
		public void PutBoolean(string key, bool value) => _values[key] = value;
		public void PutInt(string key, int value) => _values[key] = value;
		public void PutByte(string key, sbyte value) => _values[key] = value;
		public void PutLong(string key, long value) => _values[key] = value;
		public void PutDouble(string key, double value) => _values[key] = value;
		public void PutFloat(string key, float value) => _values[key] = value;
		public void PutIntArray(string key, int[] value) => _values[key] = value;
		public void PutStringArray(string key, string[] value) => _values[key] = value;
		public void PutParcelable(string key, Java.Lang.Object value) => _values[key] = value;
		public void PutBundle(string key, Bundle value) => _values[key] = value;

		public string GetString(string key) => GetValue(key) as string;
		public bool GetBoolean(string key) => GetBoolean(key, false);
		public bool GetBoolean(string key, bool defaultValue) => GetValue(key) is bool b ? b : defaultValue;
		public int GetInt(string key) => GetInt(key, 0);
		public sbyte GetByte(string key) => GetValue(key) is sbyte b ? b : (sbyte)0;
		public int GetInt(string key, int defaultValue) => GetValue(key) is int i ? i : defaultValue;
		public int[] GetIntArray(string key) => GetValue(key) as int[];
		public string[] GetStringArray(string key) => GetValue(key) as string[];
		public Java.Lang.Object GetParcelable(string key) => GetValue(key) as Java.Lang.Object;
		public Bundle GetBundle(string key) => GetValue(key) as Bundle;
	}

	public enum BuildVersionCodes
	{
		Base = 1,
		Donut = 4,
		JellyBean = 16,
		JellyBeanMr2 = 18,
		Kitkat = 19,
		Lollipop = 21,
		LollipopMr1 = 22,
		M = 23,
		N = 24,
		O = 26,
		P = 28,
		Q = 29,
		R = 30,
		S = 31,
		S_V2 = 32,
		Tiramisu = 33,
	}

	/// <summary>The stand-in reports itself as an Android 13 (API 33) device.</summary>
	public static class Build
	{
		public static string Model => "VelraNia host stand-in";

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
			public static string Release => "13";
		}

		public static class VersionCodes
		{
			public const int O = 26;
		}
	}

	public static class SystemClock
	{
		public static long ElapsedRealtime() => System.Environment.TickCount64;
	}

	/// <summary>Storage folders under the host's data directory.</summary>
	public static class Environment
	{
		public static string DirectoryPictures => "Pictures";
		public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.Combine(Android.Runtime.AndroidHost.DataDirectory, "external"));
		public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);
	}

	public interface IBinder : IDisposable
	{
	}

	public class Binder : Java.Lang.Object, IBinder
	{
	}

	/// <summary>Runs DoInBackground on a worker thread.</summary>
	public abstract class AsyncTask : Java.Lang.Object
	{
		protected abstract Java.Lang.Object DoInBackground(params Java.Lang.Object[] @params);

		public AsyncTask Execute(params Java.Lang.Object[] @params)
		{
			// The result of DoInBackground is dropped; Android would pass it to OnPostExecute on
			// the main thread, which this stub has no hook for.
			Task.Run(() => DoInBackground(@params));
			return this;
		}
	}

	public enum BatteryProperty
	{
		Capacity = 4,
	}

	public class BatteryManager : Java.Lang.Object
	{
		public const string ExtraLevel = "level";

		/// <summary>
		/// Capacity is always 100 here, and every other property 0, whatever the device's real
		/// battery state.
		/// </summary>
		public int GetIntProperty(int id) => id == (int)BatteryProperty.Capacity ? 100 : 0;
	}

	public sealed class LocaleList : Java.Lang.Object
	{
		private readonly Java.Util.Locale[] _locales;

		public LocaleList(params Java.Util.Locale[] locales) { _locales = locales; }

		public bool IsEmpty => _locales.Length == 0;
		public Java.Util.Locale Get(int index) => _locales[index];
	}
}
