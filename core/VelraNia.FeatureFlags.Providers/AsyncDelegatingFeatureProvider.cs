/*
 * Adapts any async function that returns a FeatureValueCollection into an IAsyncFeatureProvider,
 * so FeatureSetFactory.GetFeatureSetFromProviderAsync can use it without a dedicated provider
 * class.
 */
using System;
using System.Threading.Tasks;

namespace VelraNia.FeatureFlags.Providers
{
    public class AsyncDelegatingFeatureProvider : IAsyncFeatureProvider
    {
        private readonly Func<Task<FeatureValueCollection>> _delegate;

        public AsyncDelegatingFeatureProvider(Func<Task<FeatureValueCollection>> del)
        {
            if(del == null) throw new ArgumentNullException(nameof(del));
            
            _delegate = del;
        }
        Task<FeatureValueCollection> IAsyncFeatureProvider.GetFeatureInfo()
        {
            // The delegate runs again on every call, and its result is not cached.
            return _delegate.Invoke();
        }
    }
}
