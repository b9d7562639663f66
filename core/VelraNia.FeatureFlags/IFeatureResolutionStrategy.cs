/*
 * Decides what FeatureSet cannot: ResolveFeatureEnabled handles absent keys and
 * ResolveFeatureStatus handles Unknown states, each given every known entry.
 */
using System.Collections.Generic;

namespace VelraNia.FeatureFlags
{
    public interface IFeatureResolutionStrategy<TEnum> where TEnum : struct
    {
        bool ResolveFeatureEnabled(TEnum unknownFeature, IReadOnlyCollection<FeatureInfo<TEnum>> manifest);
        FeatureState ResolveFeatureStatus(TEnum unknownFeature, IReadOnlyCollection<FeatureInfo<TEnum>> manifest);
    }
}
