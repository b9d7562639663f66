/*
 * Turns raw string name/state pairs from a sync or async provider into a FeatureSet keyed by
 * TEnum. Every set it builds shares one resolution strategy. Both entry points fetch the values
 * first and then run the same Parse step.
 */
using VelraNia.FeatureFlags.Strategies;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNia.FeatureFlags
{
    public class FeatureSetFactory<TEnum> where TEnum : struct
    {
        private readonly IFeatureResolutionStrategy<TEnum> _resolutionStrategy;

        /// <summary>
        /// Defaults to the strict strategy, so unresolved lookups throw.
        /// </summary>
        public FeatureSetFactory() : this(new StrictResolutionStrategy<TEnum>())
        {
        }

        public FeatureSetFactory(IFeatureResolutionStrategy<TEnum> resolutionStrategy)
        {
            if (resolutionStrategy == null) throw new ArgumentNullException(nameof(resolutionStrategy));

            _resolutionStrategy = resolutionStrategy;
        }

        public IFeatureSet<TEnum> GetFeatureSetFromProvider(IFeatureProvider provider)
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));

            var results = provider.GetFeatureInfo();
            return Parse(results);
        }

        public async Task<IFeatureSet<TEnum>> GetFeatureSetFromProviderAsync(IAsyncFeatureProvider provider)
        {
            if (provider == null) throw new ArgumentNullException(nameof(provider));

            var results = await provider.GetFeatureInfo();
            return Parse(results);
        }

        private FeatureSet<TEnum> Parse(FeatureValueCollection collection)
        {
            if (collection == null) throw new ArgumentNullException(nameof(collection));

            // Names and states are matched ignoring case. For example, "search":"ENABLED" gives
            // Search as Enabled, an unparseable state such as "on" gives Unknown, and a name
            // matching no TEnum member is dropped. Enum.TryParse also accepts numeric text.
            var parsedCollection = collection.Select(kvp =>
            {
                if (Enum.TryParse<TEnum>(kvp.Key, true, out var name))
                {
                    return Enum.TryParse<FeatureState>(kvp.Value, true, out var state) 
                        ? new FeatureInfo<TEnum>(name, state) 
                        : new FeatureInfo<TEnum>(name, FeatureState.Unknown);
                }
                return null;
            }).Where(n => n != null).ToDictionary(n => n.Key, n => n);

            return new FeatureSet<TEnum>(_resolutionStrategy, parsedCollection);
        }
    }
}
