/*
 * Compares this app's integer version code and yields a VersionCompareResult.
 */
using System.Threading.Tasks;

namespace VelraNia.Mobile.Services.Versioning
{
    public interface IVersionService
    {
        Task<VersionCompareResult> CompareVersionInfo(int thisAppVersionCode);
    }
}
