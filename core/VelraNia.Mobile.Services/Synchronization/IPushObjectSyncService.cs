/*
 * Declares one entry point that handles an object sync request whose type and id both arrive as
 * strings.
 */
using System.Threading.Tasks;

namespace VelraNia.Mobile.Services.Synchronization
{
    public interface IPushObjectSyncService
    {
        Task ProcessAppObjectSync(string type, string id);
    }
}
