/*
 * Feature-flag fallback that treats any feature missing from the manifest as enabled; both methods
 * ignore their arguments and always return enabled.
 */
using System.Collections.Generic;
using VelraNia.FeatureFlags;

namespace VelraNia.Mobile.Core
{
	public class EnabledByDefaultResolutionStrategy : IFeatureResolutionStrategy<Features>
	{
		bool IFeatureResolutionStrategy<Features>.ResolveFeatureEnabled(Features unknownFeature, IReadOnlyCollection<FeatureInfo<Features>> manifest)
		{
			return true;
		}

		FeatureState IFeatureResolutionStrategy<Features>.ResolveFeatureStatus(Features unknownFeature, IReadOnlyCollection<FeatureInfo<Features>> manifest)
		{
			return FeatureState.Enabled;
		}
	}
}
