/*
 * Describes a sync adapter for one domain type. Its CanPush and CanPull flags state which of Push
 * and Pull apply, and each takes the last sync date.
 */
using System;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Services.Synchronization
{
    public interface IDomainSyncAdapter
    {
        bool CanPush { get; }
        bool CanPull { get; }
        Type DomainType { get; }

        Task<bool> Pull(DateTime lastSyncDate);
        Task<bool> Push(DateTime lastSyncDate);
    }
}
