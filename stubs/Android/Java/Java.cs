// Stand-in for the Android host: the Java.* types of Mono.Android that the app uses (Java.Lang.Object as the common
// base, strings, booleans, classes, a few exceptions, java.io.File, java.util.Calendar and maps), as plain .NET objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Runtime;

namespace Java.Lang
{
	public class Object : IJavaObject
	{
		public Object() { }
		public Object(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }

		public IntPtr Handle { get; protected set; }
		public Class Class => Class.FromType(GetType());

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		public static explicit operator int(Object value) => int.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);

		public static implicit operator Object(int value) => new Boxed(value);

		/// <summary>A .NET value handed where a Java object is expected (java.lang.Integer and the like).</summary>
		private sealed class Boxed : Object
		{
			private readonly object _value;

			public Boxed(object value) { _value = value; }

			public override string ToString() => Convert.ToString(_value, System.Globalization.CultureInfo.InvariantCulture);
			public override bool Equals(object obj) => obj is Boxed other && Equals(other._value, _value);
			public override int GetHashCode() => _value.GetHashCode();
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class DeprecatedAttribute : Attribute
	{
	}

	public interface ICharSequence : IEnumerable<char>, IJavaObject
	{
		int Length();
		char CharAt(int index);
		string ToString();
	}

	public class String : Object, ICharSequence
	{
		private readonly string _value;

		public String(string value) { _value = value ?? string.Empty; }

		public int Length() => _value.Length;
		public char CharAt(int index) => _value[index];
		public override string ToString() => _value;
		public IEnumerator<char> GetEnumerator() => _value.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => _value.GetEnumerator();
	}

	public sealed class Boolean : Object
	{
		private readonly bool _value;

		public Boolean(bool value) { _value = value; }

		public bool BooleanValue() => _value;
		public override string ToString() => _value ? "true" : "false";
	}

	public sealed class Class : Object
	{
		private Class(Type type) { Type = type; }

		public Type Type { get; }
		public string Name => Type.FullName;

		public static Class FromType(Type type) => new Class(type);
	}

	public class Throwable : System.Exception
	{
		public Throwable() { }
		public Throwable(string message) : base(message) { }
	}

	public class ClassCastException : Throwable
	{
		public ClassCastException() { }
		public ClassCastException(string message) : base(message) { }
	}

	public class IllegalStateException : Throwable
	{
		public IllegalStateException() { }
		public IllegalStateException(string message) : base(message) { }
	}
}

namespace Java.IO
{
	/// <summary>A java.io.File over the file system of this machine.</summary>
	public class File : Java.Lang.Object
	{
		public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
		public File(File parent, string child) : this(System.IO.Path.Combine(parent.AbsolutePath, child ?? string.Empty)) { }
		public File(string parent, string child) : this(System.IO.Path.Combine(parent, child ?? string.Empty)) { }

		public string AbsolutePath { get; }
		public string Name => System.IO.Path.GetFileName(AbsolutePath);

		public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);
		public bool Mkdirs()
		{
			if (Directory.Exists(AbsolutePath))
				return false;
			Directory.CreateDirectory(AbsolutePath);
			return true;
		}
		public bool Delete()
		{
			if (!System.IO.File.Exists(AbsolutePath))
				return false;
			System.IO.File.Delete(AbsolutePath);
			return true;
		}
		public void DeleteOnExit() => AppDomain.CurrentDomain.ProcessExit += (s, e) => Delete();
		public override string ToString() => AbsolutePath;
	}

	public class FileOutputStream : Java.Lang.Object
	{
		private readonly FileStream _stream;

		public FileOutputStream(File file) { _stream = new FileStream(file.AbsolutePath, FileMode.Create, FileAccess.Write); }

		public System.Threading.Tasks.Task WriteAsync(byte[] buffer) => _stream.WriteAsync(buffer, 0, buffer.Length);
		public void Close() => _stream.Dispose();

		protected override void Dispose(bool disposing)
		{
			_stream.Dispose();
			base.Dispose(disposing);
		}
	}
}

namespace Java.Util
{
	public enum CalendarField
	{
		Year = 1,
		Month = 2,
		DayOfMonth = 5,
		HourOfDay = 11,
		Minute = 12,
		Second = 13,
	}

	/// <summary>A java.util.Calendar in local time, months counted from 0 as in Java.</summary>
	public class Calendar : Java.Lang.Object
	{
		private DateTime _value = DateTime.Now;

		public static Calendar Instance => new Calendar();

		public long TimeInMillis
		{
			get => new DateTimeOffset(_value).ToUnixTimeMilliseconds();
			set => _value = DateTimeOffset.FromUnixTimeMilliseconds(value).LocalDateTime;
		}

		public void Set(CalendarField field, int value)
		{
			var v = _value;
			switch (field)
			{
				case CalendarField.Year: _value = v.AddYears(value - v.Year); break;
				case CalendarField.Month: _value = v.AddMonths(value + 1 - v.Month); break;
				case CalendarField.DayOfMonth: _value = v.AddDays(value - v.Day); break;
				case CalendarField.HourOfDay: _value = v.AddHours(value - v.Hour); break;
				case CalendarField.Minute: _value = v.AddMinutes(value - v.Minute); break;
				case CalendarField.Second: _value = v.AddSeconds(value - v.Second); break;
			}
		}
	}

	public class Locale : Java.Lang.Object
	{
		private readonly System.Globalization.CultureInfo _culture;

		public Locale(System.Globalization.CultureInfo culture) { _culture = culture; }

		public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentCulture);

		/// <summary>Java's form: language_COUNTRY.</summary>
		public override string ToString() => _culture.Name.Replace('-', '_');
	}

	public abstract class AbstractMap : Java.Lang.Object
	{
		protected readonly Dictionary<object, object> Items = new Dictionary<object, object>();

		public Java.Lang.Object Get(Java.Lang.Object key) => Items.TryGetValue(key, out var v) ? v as Java.Lang.Object : null;
		public Java.Lang.Object Get(string key) => Items.TryGetValue(key, out var v) ? v as Java.Lang.Object : null;
		public ICollection KeySet() => Items.Keys.ToList();
	}

	public class HashMap : AbstractMap
	{
	}
}

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute() { }
		public ExportAttribute(string name) { Name = name; }
		public string Name { get; set; }
	}
}
