/*
 * PushObjectSyncChanged takes a server id of type S. GetObjectSyncChanged takes a local id of type
 * L and returns a T.
 */
using System.Threading.Tasks;

namespace VelraNia.Mobile.Services.Synchronization
{
    public interface IPushObjectSyncChanged<S,L,T>
    {
        Task<bool> PushObjectSyncChanged(S serverId);

        Task<T> GetObjectSyncChanged(L localId);
    }
}
