/*
 * Read-only feature lookup by enum; IsEnabled may consult a strategy, while TryGetFeatureEnabled
 * reports only explicit states.
 */
using System.Collections.Generic;

namespace VelraNia.FeatureFlags
{
    public interface IFeatureSet<TEnum> : IReadOnlyDictionary<TEnum, FeatureInfo<TEnum>> where TEnum : struct
    {
        bool IsEnabled(TEnum featureFlag);
        bool TryGetFeatureEnabled(TEnum featureFlag, out bool featureEnabled);
    }
}
