using System.Threading.Tasks;
using VelraNia.Mobile.Domain.GpsTrak;

namespace VelraNia.Mobile.Droid.Services.Locations
{
    public interface ILocationAccumulator
    {
        /// <summary>
        /// Resolves one location, waiting at most maxWaitSeconds, which defaults to 30.
        /// </summary>
        Task<GpsTrakLocation> GetLocation(int maxWaitSeconds = 30);
    }
}
