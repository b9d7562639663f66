/*
 * Unknown marks state text that did not parse; FeatureSet defers such features to the resolution
 * strategy.
 */
namespace VelraNia.FeatureFlags
{
    public enum FeatureState
    {
        Disabled,
        Enabled,
        Unknown
    }
}
