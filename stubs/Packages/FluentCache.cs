// Stand-in for the FluentCache package (not served by any registry here): a real in-memory cache behind the
// fluent chain that the core services call: cache.WithKey(..).WithRegion(..)[.WithParameters(..)]
// .RetrieveUsingAsync(..).ExpireAfter(..).Validate(..)/.InvalidateIf(..).GetValueAsync(), and .ClearValue().
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using FluentCache.Strategies;

namespace FluentCache
{
	public enum CacheValidationResult
	{
		Valid,
		Invalid
	}

	/// <summary>A value read from the cache, with the time it was stored.</summary>
	public class CachedValue<T>
	{
		public CachedValue(T value, DateTime cachedDate)
		{
			Value = value;
			CachedDate = cachedDate;
		}

		public T Value { get; }

		public DateTime CachedDate { get; }
	}

	public interface ICache
	{
		bool TryGet<T>(string region, string key, out CachedValue<T> value);

		void Set<T>(string region, string key, T value, TimeSpan? expireAfter);

		void Remove(string region, string key);
	}

	public static class CacheExtensions
	{
		public static CacheStrategy WithKey(this ICache cache, string key) => new CacheStrategy(cache, key, null);
	}
}

namespace FluentCache.Simple
{
	/// <summary>Keeps the values in a dictionary, each until its expiry time.</summary>
	public class FluentDictionaryCache : ICache
	{
		private readonly ConcurrentDictionary<string, (object Value, DateTime CachedDate, DateTime? Expires)> _values = new ConcurrentDictionary<string, (object, DateTime, DateTime?)>();

		public bool TryGet<T>(string region, string key, out CachedValue<T> value)
		{
			value = null;
			if (!_values.TryGetValue(FullKey(region, key), out var entry))
				return false;
			if (entry.Expires.HasValue && entry.Expires.Value <= DateTime.UtcNow)
			{
				Remove(region, key);
				return false;
			}
			if (!(entry.Value is T) && entry.Value != null)
				return false;
			value = new CachedValue<T>((T)entry.Value, entry.CachedDate);
			return true;
		}

		public void Set<T>(string region, string key, T value, TimeSpan? expireAfter)
		{
			var now = DateTime.UtcNow;
			_values[FullKey(region, key)] = (value, now, expireAfter.HasValue ? now + expireAfter.Value : (DateTime?)null);
		}

		public void Remove(string region, string key) => _values.TryRemove(FullKey(region, key), out _);

		private static string FullKey(string region, string key) => $"{region}\u001f{key}";
	}
}

namespace FluentCache.Strategies
{
	public class CacheStrategy
	{
		protected readonly ICache Cache;
		protected readonly string Key;
		protected readonly string Region;

		public CacheStrategy(ICache cache, string key, string region)
		{
			Cache = cache;
			Key = key;
			Region = region;
		}

		public CacheStrategy WithRegion(string region) => new CacheStrategy(Cache, Key, region);

		public ParameterizedCacheStrategy<P1> WithParameters<P1>(P1 p1) => new ParameterizedCacheStrategy<P1>(Cache, Key, Region, p1);

		public ParameterizedCacheStrategy<P1, P2, P3, P4> WithParameters<P1, P2, P3, P4>(P1 p1, P2 p2, P3 p3, P4 p4)
			=> new ParameterizedCacheStrategy<P1, P2, P3, P4>(Cache, Key, Region, p1, p2, p3, p4);

		protected TimeSpan? ExpiresAfter;

		public CacheStrategy ExpireAfter(TimeSpan expireAfter)
		{
			ExpiresAfter = expireAfter;
			return this;
		}

		public CacheStrategyAsync<T> RetrieveUsingAsync<T>(Func<Task<T>> retrieve)
		{
			var strategy = new CacheStrategyAsync<T>(Cache, Key, Region, retrieve);
			return ExpiresAfter.HasValue ? strategy.ExpireAfter(ExpiresAfter.Value) : strategy;
		}

		public void ClearValue() => Cache.Remove(Region, Key);
	}

	public class ParameterizedCacheStrategy<P1> : CacheStrategy
	{
		private readonly P1 _p1;

		public ParameterizedCacheStrategy(ICache cache, string key, string region, P1 p1) : base(cache, $"{key}({p1})", region)
		{
			_p1 = p1;
		}

		public CacheStrategyAsync<T> RetrieveUsingAsync<T>(Func<P1, Task<T>> retrieve) => RetrieveUsingAsync(() => retrieve(_p1));
	}

	public class ParameterizedCacheStrategy<P1, P2, P3, P4> : CacheStrategy
	{
		private readonly P1 _p1;
		private readonly P2 _p2;
		private readonly P3 _p3;
		private readonly P4 _p4;

		public ParameterizedCacheStrategy(ICache cache, string key, string region, P1 p1, P2 p2, P3 p3, P4 p4)
			: base(cache, $"{key}({p1},{p2},{p3},{p4})", region)
		{
			_p1 = p1;
			_p2 = p2;
			_p3 = p3;
			_p4 = p4;
		}

		public CacheStrategyAsync<T> RetrieveUsingAsync<T>(Func<P1, P2, P3, P4, Task<T>> retrieve) => RetrieveUsingAsync(() => retrieve(_p1, _p2, _p3, _p4));
	}

	public class CacheStrategyAsync<T>
	{
		private readonly ICache _cache;
		private readonly string _key;
		private readonly string _region;
		private readonly Func<Task<T>> _retrieve;
		private TimeSpan? _expireAfter;
		private Func<CachedValue<T>, CacheValidationResult> _validate = _ => CacheValidationResult.Valid;

		public CacheStrategyAsync(ICache cache, string key, string region, Func<Task<T>> retrieve)
		{
			_cache = cache;
			_key = key;
			_region = region;
			_retrieve = retrieve;
		}

		public CacheStrategyAsync<T> ExpireAfter(TimeSpan expireAfter)
		{
			_expireAfter = expireAfter;
			return this;
		}

		public CacheStrategyAsync<T> Validate(Func<CachedValue<T>, CacheValidationResult> validate)
		{
			_validate = validate;
			return this;
		}

		/// <summary>The cached value is retrieved again when <paramref name="invalidate"/> answers true for it, and kept otherwise.</summary>
		public CacheStrategyAsync<T> InvalidateIf(Func<CachedValue<T>, bool> invalidate)
			=> Validate(cached => invalidate(cached) ? CacheValidationResult.Invalid : CacheValidationResult.Valid);

		public async Task<T> GetValueAsync()
		{
			if (_cache.TryGet<T>(_region, _key, out var cached) && _validate(cached) == CacheValidationResult.Valid)
				return cached.Value;

			var value = await _retrieve().ConfigureAwait(false);
			_cache.Set(_region, _key, value, _expireAfter);
			return value;
		}
	}
}
