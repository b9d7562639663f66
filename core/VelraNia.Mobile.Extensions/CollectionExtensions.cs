using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.Extensions
{
    /// <summary>
    /// Null-tolerant helpers for sequences. None of them throws on a null source.
    /// </summary>
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        public static bool IsNullOrEmpty(this IEnumerable source)
        {
            // Only the first MoveNext is needed, so a lazy sequence is started but never run to
            // the end.
            return source == null || !source.GetEnumerator().MoveNext();
        }

        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }

        public static List<T> ToNullSafeList<T>(this IEnumerable<T> source)
        {
            return source?.ToList() ?? new List<T>();
        }

        public static TResult MaxOrDefault<T, TResult>(this IEnumerable<T> source, Func<T, TResult> selector)
        {
            // Null or empty gives default(TResult), for example 0 for int or null for a reference
            // type. Otherwise the source is enumerated twice.
            return source.IsNullOrEmpty() ? default(TResult) : source.Max(selector);
        }

        public static Dictionary<TKey, T> ToSafeDictionaryFirstOrDefault<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            return source.ToSafeDictionaryFirstOrDefault(keySelector, a => a);
        }

        public static Dictionary<TKey, TValue> ToSafeDictionaryFirstOrDefault<T, TKey, TValue>(this IEnumerable<T> source, Func<T, TKey> keySelector, Func<T, TValue> valueSelector)
        {
            var dictionary = new Dictionary<TKey, TValue>();
            foreach (var item in source.EmptyIfNull())
            {
                var key = keySelector(item);
                // The first item for a key wins and null keys are skipped. Keys A, B, A give two
                // entries, with A mapped to the first item.
                if (key != null && !dictionary.ContainsKey(key))
                    dictionary.Add(key, valueSelector(item));
            }
            return dictionary;
        }

        public static Dictionary<TKey, T> ToNullSafeDictionary<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            return source.ToNullSafeDictionary(keySelector, a => a);
        }

        public static Dictionary<TKey, TValue> ToNullSafeDictionary<T, TKey, TValue>(this IEnumerable<T> source, Func<T, TKey> keySelector, Func<T, TValue> valueSelector)
        {
            // Unlike ToSafeDictionaryFirstOrDefault, this throws on a duplicate or null key. Only
            // a null source is tolerated.
            return source.EmptyIfNull().ToDictionary(keySelector, valueSelector);
        }

        public static Dictionary<TKey, List<T>> ToSafeDictionaryOfLists<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            return source.ToSafeDictionaryOfLists(keySelector, a => a);
        }

        public static Dictionary<TKey, List<TValue>> ToSafeDictionaryOfLists<T, TKey, TValue>(this IEnumerable<T> source, Func<T, TKey> keySelector, Func<T, TValue> valueSelector)
        {
            var dictionary = new Dictionary<TKey, List<TValue>>();
            foreach (var item in source.EmptyIfNull())
            {
                var key = keySelector(item);
                if (key == null)
                    continue;
                // The list is created the first time a key is seen. Items keep their source order
                // within each key.
                if (!dictionary.TryGetValue(key, out var list))
                    dictionary.Add(key, list = new List<TValue>());
                list.Add(valueSelector(item));
            }
            return dictionary;
        }

        public static Dictionary<TKey, HashSet<TValue>> ToSafeDictionaryOfHashSet<T, TKey, TValue>(this IEnumerable<T> source, Func<T, TKey> keySelector, Func<T, TValue> valueSelector)
        {
            // Equal values under one key collapse into a single set entry.
            return source.ToSafeDictionaryOfLists(keySelector, valueSelector).ToDictionary(a => a.Key, a => a.Value.ToHashSet());
        }
    }
}
