/*
 * Default strategy for FeatureSetFactory's parameterless constructor. It never guesses, so
 * FeatureSet.IsEnabled throws for any feature that is missing or whose state is Unknown.
 */
using System.Collections.Generic;

namespace VelraNia.FeatureFlags.Strategies
{
    public class StrictResolutionStrategy<TEnum> : IFeatureResolutionStrategy<TEnum> where TEnum : struct
    {
        bool IFeatureResolutionStrategy<TEnum>.ResolveFeatureEnabled(TEnum unknownFeature, IReadOnlyCollection<FeatureInfo<TEnum>> manifest)
        {
            // Reached when the feature is absent from the set.
            throw FeatureNotFoundException.For(unknownFeature);
        }

        FeatureState IFeatureResolutionStrategy<TEnum>.ResolveFeatureStatus(TEnum unknownFeature, IReadOnlyCollection<FeatureInfo<TEnum>> manifest)
        {
            // Reached when the feature is present but its state text did not parse.
            throw UnspecifiedFeatureStateException.For(unknownFeature);
        }
    }
}
