/*
 * Declares a group pull whose sync package comes wrapped in ResponsePackage.
 */
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    public interface IGroupApi
    {
        Task<ResponsePackage<Models.SyncPackage<Models.GroupModel>>> GetSyncPackageAsync(System.DateTime lastSyncDate);
    }
}
