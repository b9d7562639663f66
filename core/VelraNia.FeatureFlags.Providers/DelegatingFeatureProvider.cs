/*
 * Wraps a synchronous function that returns a FeatureValueCollection as an IFeatureProvider for
 * FeatureSetFactory.GetFeatureSetFromProvider.
 */
using System;

namespace VelraNia.FeatureFlags.Providers
{
    public class DelegatingFeatureProvider : IFeatureProvider
    {
        private readonly Func<FeatureValueCollection> _delegate;

        public DelegatingFeatureProvider(Func<FeatureValueCollection> del)
        {
            if(del == null) throw new ArgumentNullException(nameof(del));
            
            _delegate = del;
        }
        FeatureValueCollection IFeatureProvider.GetFeatureInfo()
        {
            // Each call invokes the delegate again, so results are not cached between calls.
            return _delegate.Invoke();
        }
    }
}
