using System;
using System.Threading.Tasks;
using VelraNia.Mobile.Services.Synchronization;

namespace VelraNia.Mobile.Interfaces
{
    /// <summary>
    /// The default SyncAll timeout of 5 * 60 * 1000 is 300000 ms, which is five minutes.
    /// </summary>
    public interface ISynchronizer
    {
        /// <summary>
        /// Raised when clock events were written from or to the server.
        /// </summary>
        event EventHandler ClockEventStateSynced;

        /// <summary>
        /// The clock events waiting to be sent, published whenever that queue changes.
        /// </summary>
        IObservable<SyncQueueEventPackage> SyncQueueEvent { get; }

        /// <summary>
        /// Resets what SyncQueueEvent publishes.
        /// </summary>
        void ResetSyncQueueEventState();

        /// <summary>
        /// Sends the clock events waiting, then pulls every kind of data changed since its last sync.
        /// </summary>
        /// <param name="mode">The sync mode.</param>
        /// <param name="timeout">How long to wait for the sync, in milliseconds.</param>
        Task SyncAll(SyncMode mode = SyncMode.Full, int timeout = 5 * 60 * 1000);

        /// <summary>
        /// One method per kind of data, so each can be synced on its own as well as through
        /// SyncAll.
        /// </summary>
        Task<bool> SyncCompanySettings();
        Task<bool> SyncEmployees();
        Task<bool> SyncGroups();
        Task<bool> SyncJobs();
        Task<bool> SyncTasks();
        Task<bool> SyncCustomers();
        Task<bool> SyncNewComments();

        /// <summary>
        /// Returns a plain Task with no result, unlike the Sync methods.
        /// </summary>
        Task RefreshPermissionStatus();

        /// <summary>
        /// Synchronous, unlike the other clock event methods.
        /// </summary>
        void PrePostClockEvents();
        Task<bool> SyncClockEvents();
        Task SyncClockEventsInProgress();
    }
}
