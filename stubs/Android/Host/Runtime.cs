// Stand-in for the Android host: the Android.Runtime types the app names (Xamarin binding attributes, JniHandleOwnership,
// JavaCast, JavaDictionary). There is no Java VM here; a "Java" object is a plain .NET object.
using System;
using System.Collections;

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
		TransferGlobalRef = 2,
	}

	public interface IJavaObject : IDisposable
	{
		IntPtr Handle { get; }
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name) { Name = name; }
		public string Name { get; }
	}

	public static class Extensions
	{
		/// <summary>Without a Java VM a cast is a .NET cast.</summary>
		public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class
		{
			return instance as TResult;
		}
	}

	/// <summary>A java.util.Map as a plain dictionary.</summary>
	public class JavaDictionary : Java.Lang.Object, IDictionary
	{
		private readonly Hashtable _items = new Hashtable();

		public object this[object key] { get => _items[key]; set => _items[key] = value; }
		public ICollection Keys => _items.Keys;
		public ICollection Values => _items.Values;
		public bool IsReadOnly => false;
		public bool IsFixedSize => false;
		public int Count => _items.Count;
		public object SyncRoot => _items.SyncRoot;
		public bool IsSynchronized => false;
		public void Add(object key, object value) => _items.Add(key, value);
		public void Clear() => _items.Clear();
		public bool Contains(object key) => _items.Contains(key);
		public IDictionaryEnumerator GetEnumerator() => _items.GetEnumerator();
		public void Remove(object key) => _items.Remove(key);
		public void CopyTo(Array array, int index) => _items.CopyTo(array, index);
		IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();
	}
}
