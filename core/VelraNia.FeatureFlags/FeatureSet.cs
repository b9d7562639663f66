/*
 * Read-only view of parsed features, keyed by enum value, that answers whether a feature is on. A
 * known Enabled or Disabled state is answered directly. A missing key or an Unknown state is
 * passed to the resolution strategy, together with a list snapshot of every entry.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace VelraNia.FeatureFlags
{
    internal class FeatureSet<TEnum> : IFeatureSet<TEnum> where TEnum : struct
    {
        private readonly IReadOnlyDictionary<TEnum, FeatureInfo<TEnum>> _innerDic;
        private readonly IFeatureResolutionStrategy<TEnum> _resolutionStrategy;

        public IEnumerable<TEnum> Keys => _innerDic?.Keys ?? Enumerable.Empty<TEnum>();
        public IEnumerable<FeatureInfo<TEnum>> Values => _innerDic?.Values ?? Enumerable.Empty<FeatureInfo<TEnum>>();
        public int Count => _innerDic?.Count ?? 0;

        /// <summary>
        /// Unlike a normal dictionary, the indexer never throws for a missing key: it returns a
        /// fresh Unknown entry, and that entry is not added to the set.
        /// </summary>
        public FeatureInfo<TEnum> this[TEnum key] => GetFeatureInfo(key);

        internal FeatureSet(IFeatureResolutionStrategy<TEnum> resolutionStrategy, 
            IDictionary<TEnum, FeatureInfo<TEnum>> featureSet)
        {
            _resolutionStrategy = resolutionStrategy;
            // A null input gives an empty set. The caller's dictionary is wrapped rather than
            // copied, so later changes to it show through.
            var resultDic = featureSet ?? new Dictionary<TEnum, FeatureInfo<TEnum>>();
            _innerDic = new ReadOnlyDictionary<TEnum, FeatureInfo<TEnum>>(resultDic);
        }

        public bool IsEnabled(TEnum featureFlag)
        {
            if (_innerDic.TryGetValue(featureFlag, out var featureInfo))
            {
                if (featureInfo.State == FeatureState.Unknown)
                {
                    // A key that is present but Unknown goes to ResolveFeatureStatus, and only a
                    // resolved Enabled counts as true.
                    return _resolutionStrategy.ResolveFeatureStatus(featureFlag, _innerDic.Values.ToList()) == FeatureState.Enabled;
                }
                return featureInfo.State == FeatureState.Enabled;
            }

            // An absent key goes to ResolveFeatureEnabled; with the strict strategy this throws
            // FeatureNotFoundException.
            return _resolutionStrategy.ResolveFeatureEnabled(featureFlag, _innerDic.Values.ToList());
        }

        public bool TryGetFeatureEnabled(TEnum featureFlag, out bool featureEnabled)
        {
            featureEnabled = false;

            if (_innerDic.TryGetValue(featureFlag, out var featureInfo))
            {
                // Unlike IsEnabled, this never consults the strategy: an Unknown or missing
                // feature returns false and leaves featureEnabled false.
                if (featureInfo.State == FeatureState.Unknown)
                    return false;

                featureEnabled = featureInfo.State == FeatureState.Enabled;
                return true;
            }

            return false;
        }

        public bool ContainsKey(TEnum key)
        {
            return _innerDic.ContainsKey(key);
        }

        public bool TryGetValue(TEnum key, out FeatureInfo<TEnum> value)
        {
            return _innerDic.TryGetValue(key, out value);
        }

        public IEnumerator<KeyValuePair<TEnum, FeatureInfo<TEnum>>> GetEnumerator()
        {
            return _innerDic.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _innerDic.GetEnumerator();
        }

        private FeatureInfo<TEnum> GetFeatureInfo(TEnum key)
        {
            return _innerDic.TryGetValue(key, out var val) 
                ? val 
                : new FeatureInfo<TEnum>(key, FeatureState.Unknown);
        }
    }
}
