/*
 * Drives the sync screen: it lists clock events waiting to sync, grouped by local start date and
 * employee, and runs a full sync when Sync Now is pressed. Both subscriptions are made when the
 * view appears and released when it disappears, so nothing is handled while the screen is hidden.
 * Grouping and syncing run on the thread pool through Task.Run, and an exception in either path is
 * reported and shown as a generic error.
 */
using System;   
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Employees;

namespace VelraNia.Mobile.UI.Sync
{
    public class SyncViewDriver : ViewDriver<ISyncView>
    {
        private IDisposable _syncNowPressedObs;
        private IDisposable _syncQueueObs;

        private readonly ISynchronizer _synchronizer;
        private readonly IReportingService _reportingService;
        private readonly INetworkStatus _networkStatus;
        private readonly IEmployeeService _employeeService;

        public SyncViewDriver(ISyncView view, ISynchronizer synchronizer, IReportingService reportingService, IEmployeeService employeeService, INetworkStatus networkStatus)
		{
            _employeeService = employeeService;
            _synchronizer = synchronizer;
            _reportingService = reportingService;
            _networkStatus = networkStatus;

			SetView(view);
		}

		protected override void OnViewAppeared(ISyncView view)
		{
            base.OnViewAppeared(view);

            _syncNowPressedObs?.Dispose();
            _syncNowPressedObs = view.SyncNowButtonPressed.Subscribe(async s => await SyncNowBtnPrsd());

            // The synchronizer's queue state is reset before the queue event is subscribed to
            // again, each time the screen appears.
            _synchronizer.ResetSyncQueueEventState();
            _syncQueueObs?.Dispose();
            _syncQueueObs = _synchronizer.SyncQueueEvent.Subscribe(async args => await OnClockeventSyncQueueChanged(args));
        }

        protected override void OnViewDisappeared(ISyncView view)
        {
            _syncNowPressedObs?.Dispose();
            _syncNowPressedObs = null;
            _syncQueueObs?.Dispose();
            _syncQueueObs = null;
        }

        private async Task OnClockeventSyncQueueChanged(SyncQueueEventPackage evt)
        {
            try
            {
                List<ClockEventSyncObject> dataSourceForListView = await Task.Run(async () =>
                {
                    List<ClockEventSyncObject> outputList = new List<ClockEventSyncObject>();

                    // Names get a leading space so they can follow the date directly in the title;
                    // a duplicate EmployeeId makes ToDictionary throw, which lands in the catch
                    // below.
                    Dictionary<int, string> employeeNames = _employeeService.GetEmployees().ToDictionary(a => a.EmployeeId, a => " " + a.FullName);
                    foreach (var item in evt.ClockEvents.OrderBy(a => a.Start))
                    {
                        string outputEmployeeName;
                        ClockEventSyncObject clockObj;

                        var date = item.Start;
                        // Converting to local time groups events by the user's calendar day, so an
                        // event starting near midnight UTC can fall on the adjacent date.
                        date = date.ToLocalTime();

                        // Invariant M/d/yyyy gives no leading zeros: month 3, day 5 becomes 3/5
                        // followed by the four-digit year, whatever the device culture.
                        var dateStr = $"{date.ToString("M/d/yyyy", CultureInfo.InvariantCulture)}"; 
                        var title = $"{dateStr}{(employeeNames.TryGetValue(item.EmployeeId, out outputEmployeeName) ? outputEmployeeName : string.Empty)}";

                        // Events arrive ordered by start, so each group's events stay in start
                        // order and the groups are ordered by their first event.
                        clockObj = outputList.FirstOrDefault(a => a.Title == title);

                        if (clockObj == null)
                        {
                            clockObj = new ClockEventSyncObject(title, item);
                            outputList.Add(clockObj);
                        }
                        else
                        {
                            clockObj.ClockEvents.Add(item);
                        }
                    }

                    return outputList;
                });

                await View?.SetUnSyncedClockEvents(dataSourceForListView);
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                View?.OnError(LocalizedStrings.SorryButAnErrorHasOccurred);
            }
        }

        private async Task SyncNowBtnPrsd()
        {
            try
            {
                // Checked before loading is shown, so an offline press shows a titled error and
                // never starts a sync.
                if (!_networkStatus.GetInternetReachability())
                {
                    View.OnErrorWithHeader(LocalizedStrings.NoNetwork, LocalizedStrings.ANetworkConnectionIsRequiredToSyncTime);
                    return;
                }

                View.ShowLoading(LocalizedStrings.SyncingDotDotDot);

                // SyncAll completes before clock events in progress are synced, and Synced is
                // shown only if both finish without throwing.
                await Task.Run(async () =>
                {
                    await _synchronizer.SyncAll();

                    await _synchronizer.SyncClockEventsInProgress();
                });

                View?.HideLoading(LocalizedStrings.Synced);
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
                View?.OnError(LocalizedStrings.SorryButAnErrorHasOccurred);
            }
        }
    }
}
