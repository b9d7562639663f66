/*
 * Synchronous and asynchronous sources of raw feature values, which FeatureSetFactory accepts
 * through separate entry points.
 */
using System.Threading.Tasks;

namespace VelraNia.FeatureFlags
{
    public interface IAsyncFeatureProvider
    {
        Task<FeatureValueCollection> GetFeatureInfo();
    }

    public interface IFeatureProvider
    {
        FeatureValueCollection GetFeatureInfo();
    }
}
