/*
 * Sync screen contract: it emits sync-now presses, loads unsynced clock events through an
 * awaitable call, shows loading, hides loading with a message, and reports header-plus-body
 * errors.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Views;
using System;

namespace VelraNia.Mobile.UI.Sync
{
    public interface ISyncView : IView
    {
        IObservable<object> SyncNowButtonPressed { get; }

        Task SetUnSyncedClockEvents(IEnumerable<ClockEventSyncObject> clockEventList);

        void ShowLoading(string message);

        void HideLoading(string message);

        void OnErrorWithHeader(string noNetworkHeader, string noNetworkBody);
    }
}
