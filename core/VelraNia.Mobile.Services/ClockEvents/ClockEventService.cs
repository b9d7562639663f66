/*
 * Keeps the device's stored clock events in step with GPS fixes and with the server.
 * SetClockEventLocations takes one location fix and uses it to fill every event still waiting for
 * a start or end position. SyncClockEventInProgressForEmployeeAsync fetches the employee's
 * in-progress event and merges it with the local row, carrying over device-only fields, breaks and
 * attachments. After a successful sync it reloads the time clock and then raises
 * ClockEventStateSynced. DeleteClockEventsSynced prunes finished, synced events and then any clock
 * event records left without a parent event.
 */
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.WebApi;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Services.ClockEvents
{
    public class ClockEventService : IClockEventService
    {
        private readonly IDataAccess<ClockEvent> _clockEventDataAccess;
        private readonly IDataAccess<ClockEventRecord> _clockEventRecordDataAccess;
        private readonly ILocationService _locationService;
        private readonly INetworkStatus _networkStatus;
        private readonly IClockEventApi _clockEventApi;
        private readonly ITimeClock _timeClock;
        private readonly ILogger _logger;
        private readonly IReportingService _reportingService;
        /// <summary>
        /// Called on each use rather than once, so DeleteClockEventsSynced sees whoever is signed
        /// in at that moment.
        /// </summary>
        private readonly Func<User> _user;

        /// <summary>
        /// Raised only after a successful server sync, and only after the time clock has been
        /// reloaded.
        /// </summary>
        public event EventHandler ClockEventStateSynced;

        public ClockEventService(IDataAccess<ClockEvent> clockEventDataAccess,
            IDataAccess<ClockEventRecord> clockEventRecordDataAccess,
            ILocationService locationService,
            INetworkStatus networkStatus,
            IClockEventApi clockEventApi,
            ITimeClock timeclock,
            ILogger logger,
            IReportingService reportingService,
            Func<User> user)
        {
            _clockEventDataAccess = clockEventDataAccess;
            _clockEventRecordDataAccess = clockEventRecordDataAccess;
            _locationService = locationService;
            _networkStatus = networkStatus;
            _clockEventApi = clockEventApi;
            _timeClock = timeclock;
            _logger = logger;
            _reportingService = reportingService;
            _user = user;
        }

        public Task DeleteClockEventsSynced()
        {
            // With no authenticated user the id is -1, so the first clause below is true for any
            // event whose EmployeeId is not -1. Every synced, finished event is then deleted.
            int employeeId = (_user() is User u && u.IsAuthenticated) ? u.EmployeeId : -1;

            return Task.Run(() =>
            {
                // Deletes events that belong to another employee or that ended before today in
                // local time. With employee 7 signed in: 7's event ending yesterday at 23:00 is
                // deleted, 7's event ending today is kept, and employee 9's event ending today is
                // deleted. End.Value is safe because the store query already drops events with no
                // End.
                Func<ClockEvent, bool> deleteClockEventsPredicate = _ => _.EmployeeId != employeeId
                || _.End.Value.ToLocalTime().Date < DateTime.Now.Date;

                // Only events with a server id, marked synced and ended are candidates, so
                // unsynced or still-open events are never removed here.
                var clockEventsSynced = _clockEventDataAccess.Get(_ => _.IsSynced
                    && _.ClockEventId > 0
                    && _.End != null)
                    .EmptyIfNull()
                    .Where(deleteClockEventsPredicate)
                    .ToList();

                if (!clockEventsSynced.IsNullOrEmpty())
                {
                    _clockEventDataAccess.DeleteAll(clockEventsSynced);
                }

                // Ids are collected after the deletion so that records of the events just removed
                // count as orphans. Collecting them first would keep those records.
                var clockEventIdHashSet = _clockEventDataAccess.Get()
                .EmptyIfNull()
                .Select(a => a.LocalId)
                .ToHashSet();

                var clockEventRecords = _clockEventRecordDataAccess.Get()
                    .EmptyIfNull()
                    .Where(a => !clockEventIdHashSet.Contains(a.LocalClockEventId))
                    .ToList();

                if (!clockEventRecords.IsNullOrEmpty())
                {
                    _clockEventRecordDataAccess.DeleteAll(clockEventRecords);
                }
            });

        }

        /// <summary>
        /// Returns a materialised list of every stored event not yet marked synced.
        /// </summary>
        public IReadOnlyList<ClockEvent> GetClockEventsUnsynced()
        {
            return _clockEventDataAccess
               .Get(_ => _.IsSynced == false)
               .ToList();
        }

        /// <summary>
        /// Matches by server id when ce has a positive id, or by the same start, employee, job and
        /// task. Because the two tests are ORed, a start/employee/job/task match also qualifies for
        /// events with an id. Returns the first match, or null.
        /// </summary>
        public ClockEvent FindSimilarLocalClockEvent(ClockEvent ce)
        {
            return _clockEventDataAccess
                .Get(x => (ce.ClockEventId > 0 && ce.ClockEventId == x.ClockEventId)
                || (x.Start == ce.Start
                    && x.EmployeeId == ce.EmployeeId
                    && x.JobId == ce.JobId
                    && x.TaskId == ce.TaskId))
                .FirstOrDefault();
        }

        public async Task SetClockEventLocations()
        {
            // An end position counts as pending only once the event has ended.
            var clockEventsMissingLocation = _clockEventDataAccess
                .Get(_ => _.StartPositionPending
                || (_.EndPositionPending && _.End != null))
                .ToList();

            // Returns before asking for a location, so there is no wait of up to 30 seconds when
            // nothing is pending.
            if (clockEventsMissingLocation.IsNullOrEmpty())
            {
                return;
            }

            GpsTrakLocation gpsTrakLocation;
            try
            {
                // Every failure below falls back to NotAvailable. Only the general case is also
                // sent to the reporting service.
                gpsTrakLocation = await _locationService.GetPresentLocation(timeoutInSeconds: 30);
                _logger.Debug($"Location Captured: {{@location}}", gpsTrakLocation);
            }
            catch (TimeoutException ex)
            {
                gpsTrakLocation = GpsTrakLocation.NotAvailable;
                _logger.Error(ex, "TimeOutException");
            }
            catch (TaskCanceledException task)
            {
                gpsTrakLocation = GpsTrakLocation.NotAvailable;
                _logger.Error(task,"Task Canceled Due to Time Out");
            }
            catch (Exception ex)
            {
                gpsTrakLocation = GpsTrakLocation.NotAvailable;
                _logger.Error(ex, "Error getting location for ClockEvent");
                _reportingService.HandledException(ex);
            }

            // Guards against a null result so the property reads below don't throw.
            if (gpsTrakLocation is null) gpsTrakLocation = GpsTrakLocation.NotAvailable;

            // The invalid location is reported once per call, not once per event.
            if (!gpsTrakLocation.HasValidCoordinates)
            {
                _reportingService.InvalidLocation(gpsTrakLocation, "Start/End");
            }

            foreach (var clockEvent in clockEventsMissingLocation)
            {
                // One fix is shared by all events in three ways. On an error, only its status is
                // copied. With no error but no valid coordinates, the status is set to Invalid.
                // Otherwise coordinates, accuracy and status are copied.
                if (gpsTrakLocation.HasError)
                {
                    if (clockEvent.StartPositionPending)
                    {
                        clockEvent.StartPositionStatus = ModelMappings.ToPositionStatus(gpsTrakLocation.Status);
                    }

                    if (clockEvent.End != null && clockEvent.EndPositionPending)
                    {
                        clockEvent.EndPositionStatus = ModelMappings.ToPositionStatus(gpsTrakLocation.Status);
                    }
                }
                else if (!gpsTrakLocation.HasValidCoordinates)
                {
                    if (clockEvent.StartPositionPending)
                    {
                        clockEvent.StartPositionStatus = ModelMappings.ToPositionStatus(GpsTrakLocation.LocationStatus.Invalid);
                    }

                    if (clockEvent.EndPositionPending)
                    {
                        clockEvent.EndPositionStatus = ModelMappings.ToPositionStatus(GpsTrakLocation.LocationStatus.Invalid);
                    }
                }
                else
                {
                    if (clockEvent.StartPositionPending)
                    {
                        clockEvent.StartLatitude = gpsTrakLocation.Latitude;
                        clockEvent.StartLongitude = gpsTrakLocation.Longitude;
                        clockEvent.StartPositionAccuracy = gpsTrakLocation.Accuracy;
                        clockEvent.StartPositionStatus = ModelMappings.ToPositionStatus(gpsTrakLocation.Status);
                    }

                    if (clockEvent.End != null && clockEvent.EndPositionPending)
                    {
                        clockEvent.EndLatitude = gpsTrakLocation.Latitude;
                        clockEvent.EndLongitude = gpsTrakLocation.Longitude;
                        clockEvent.EndPositionAccuracy = gpsTrakLocation.Accuracy;
                        clockEvent.EndPositionStatus = ModelMappings.ToPositionStatus(gpsTrakLocation.Status);

                        // When the end position is filled, the first break that has ended, whose
                        // end status is not Pending and which lacks an end latitude or longitude
                        // also takes this fix. Only that one break is updated.
                        if (clockEvent.HasBreaks)
                        {
                            var unclosedBreak = clockEvent.Breaks.FirstOrDefault(a => a.End.HasValue && a.EndPositionStatus != PositionStatus.Pending && (!a.EndLat.HasValue || !a.EndLong.HasValue));
                            if (unclosedBreak != null)
                            {
                                unclosedBreak.EndLat = gpsTrakLocation.Latitude;
                                unclosedBreak.EndLong = gpsTrakLocation.Longitude;
                                unclosedBreak.EndAccuracy = gpsTrakLocation.Accuracy;
                                unclosedBreak.EndPositionStatus = ModelMappings.ToPositionStatus(gpsTrakLocation.Status);
                            }
                        }
                    }

                }
                // Both flags are cleared in every branch, so these events leave the query above
                // even when the fix failed. The outcome remains only as a position status.
                clockEvent.StartPositionPending = clockEvent.EndPositionPending = false;
            }

            // All changed events are written in one call after the loop.
            _clockEventDataAccess.UpdateAll(clockEventsMissingLocation);
        }

        /// <summary>
        /// Includes events that started today, events that started yesterday and are still open,
        /// and events that ended today, all in local time. For example, a shift from yesterday
        /// 22:00 to today 02:00 is included by the last clause, while a shift from yesterday 09:00
        /// to 17:00 is not.
        /// </summary>
        public Task<IEnumerable<ClockEvent>> GetClockEventsForTimeline(int employeeId)
        {
            return Task.Run(() =>
            {
                var today = DateTime.Now.Date;
                var yesterday = today.AddDays(-1);

                // The Where is deferred, so the filter runs when the caller enumerates the result;
                // today and yesterday are fixed when the task runs.
                return _clockEventDataAccess.Get(_ => _.EmployeeId == employeeId)
                    .EmptyIfNull()
                    .Where(a => a.Start.ToLocalTime().Date == today
                    || (a.Start.ToLocalTime().Date == yesterday && !a.End.HasValue)
                    || (a.End.HasValue && a.End.Value.ToLocalTime().Date == today));
            });
        }

        public async Task<bool> SyncClockEventInProgressForEmployeeAsync(int employeeId)
        {
            // Returns false without calling the API when there is no connectivity. It also returns
            // false on a failed response or an exception, and true only after the store, time
            // clock and event have all been handled.
            if (!_networkStatus.GetInternetReachability())
            {
                return false;
            }
            
            try
            {
                var response = await _clockEventApi.GetInProgressForEmployee(employeeId);

                if (response == null || !response.IsSuccess)
                {
                    return false;
                }

                // A null result means the server has no in-progress event for this employee.
                var serverClockEvent = response.Data.ToUtcClockEvent();

                if (serverClockEvent is null)
                {
                    // Only open events already marked synced are removed; unsynced open events are
                    // left in place.
                    var clockEventsWithLocalCE = _clockEventDataAccess.Get(_ => _.EmployeeId == employeeId && _.End == null && _.IsSynced).ToList();

                    if (!clockEventsWithLocalCE.IsNullOrEmpty())
                    {
                        _clockEventDataAccess.DeleteAll(clockEventsWithLocalCE);
                    }
                }
                else
                {
                    serverClockEvent.IsSynced = true;

                    // The match is by server ClockEventId only; the start-based fallback is used
                    // further down for inserts.
                    var localClockEvent = _clockEventDataAccess.Find(_ => _.ClockEventId == serverClockEvent.ClockEventId);

                    if (localClockEvent != null)
                    {
                        // The server copy replaces the local row but keeps the device-side fields:
                        // origin flag, LocalId, previous-event link and notes. Local notes
                        // overwrite any server notes.
                        serverClockEvent.IsFromThisDevice = localClockEvent.IsFromThisDevice;
                        serverClockEvent.LocalId = localClockEvent.LocalId;
                        serverClockEvent.LocalPreviousClockEventId = localClockEvent.LocalPreviousClockEventId;
                        serverClockEvent.Notes = localClockEvent.Notes;
                        
                        // Keeps a local clock-out the server does not yet reflect.
                        if (serverClockEvent.End == null)
                        {
                            serverClockEvent.End = localClockEvent.End;
                        }

                        // Breaks are merged only when the local event has some; otherwise the
                        // server's breaks are stored as they are.
                        if (localClockEvent.HasBreaks) 
                        {
                            var clockEventBreaks = new List<ClockEventBreak>();

                            foreach (var localClockEventBreak in localClockEvent.Breaks)
                            {
                                // Breaks pair up by equal ClockEventBreakId or by starts that
                                // format to the same invariant-culture string, so the comparison
                                // works at that format's precision.
                                var startString = localClockEventBreak.Start.ToString(CultureInfo.InvariantCulture);
                                var matchedBreak = serverClockEvent.Breaks.FirstOrDefault(a => localClockEventBreak.ClockEventBreakId == a.ClockEventBreakId ||
                                                                                               startString == a.Start.ToString(CultureInfo.InvariantCulture));

                                localClockEventBreak.IsSynced = true;

                                if (matchedBreak == null)
                                {
                                    clockEventBreaks.Add(localClockEventBreak);
                                }
                                else
                                {
                                    // Server values win, and the local break only fills gaps: a
                                    // missing end, or start and end positions when the server has
                                    // no accuracy for them.
                                    if (matchedBreak.End == null)
                                    {
                                        matchedBreak.End = localClockEventBreak.End;
                                    }

                                    if (!matchedBreak.StartAccuracy.HasValue)
                                    {
                                        matchedBreak.StartAccuracy = localClockEventBreak.StartAccuracy;
                                        matchedBreak.StartLat = localClockEventBreak.StartLat;
                                        matchedBreak.StartLong = localClockEventBreak.StartLong;
                                        matchedBreak.StartPositionStatus = localClockEventBreak.StartPositionStatus;
                                    }

                                    if (!matchedBreak.EndAccuracy.HasValue)
                                    {
                                        matchedBreak.EndAccuracy = localClockEventBreak.EndAccuracy;
                                        matchedBreak.EndLat = localClockEventBreak.EndLat;
                                        matchedBreak.EndLong = localClockEventBreak.EndLong;
                                        matchedBreak.EndPositionStatus = localClockEventBreak.EndPositionStatus;
                                    }

                                    matchedBreak.IsSynced = true;
                                    // The local Id and parent link are kept so the merged break
                                    // stays tied to the stored local event.
                                    matchedBreak.Id = localClockEventBreak.Id;
                                    matchedBreak.LocalClockEventId = localClockEventBreak.LocalClockEventId;

                                    clockEventBreaks.Add(matchedBreak);
                                }
                            }

                            // Adds server breaks that no local break matched. The merged list
                            // holds local-order entries first, then server-only breaks.
                            foreach (var serverClockEventBreak in serverClockEvent.Breaks)
                            {
                                var startString = serverClockEventBreak.Start.ToString(CultureInfo.InvariantCulture);
                                var isMissingFromLocalClockevent = !localClockEvent.Breaks
                                    .Any(a => serverClockEventBreak.ClockEventBreakId == a.ClockEventBreakId ||
                                    startString == a.Start.ToString(CultureInfo.InvariantCulture));

                                serverClockEventBreak.IsSynced = true;

                                if (isMissingFromLocalClockevent)
                                {
                                    clockEventBreaks.Add(serverClockEventBreak);
                                }
                            }

                            serverClockEvent.Breaks = clockEventBreaks;
                        }

                        // Local attachments come first, so when an AttachmentId appears in both
                        // sets the local instance is kept.
                        serverClockEvent.Attachments = MergeAttachments(localClockEvent.Attachments, 
                                                                        serverClockEvent.Attachments)
                                                                        .ToList();

                        // Locations are taken from the local row only when this device recorded
                        // the event and has any; otherwise the server's list stays.
                        if (localClockEvent.HasLocations && localClockEvent.IsFromThisDevice)
                        {
                            serverClockEvent.Locations = localClockEvent.Locations;
                        }

                        _clockEventDataAccess.Update(serverClockEvent);
                    }
                    else if (FindSimilarLocalClockEvent(serverClockEvent) is null)
                    {
                        _clockEventDataAccess.Insert(serverClockEvent);
                    }
                }

                // Runs for the delete and the merge paths alike, before subscribers are notified.
                await _timeClock.ReloadAsync(ContextEventType.ClockEventSynced);

                ClockEventStateSynced?.Invoke(this, EventArgs.Empty);

                return true;
            }
            catch (Exception ex)
            {
                // After any exception it is reported, the reload and event are skipped, and the
                // method returns false.
                _reportingService.HandledException(ex);
            }

            return false;
        }

        /// <summary>
        /// Accepts null for either set and removes duplicates by AttachmentId, keeping the first
        /// occurrence, so the order of the arguments decides which copy survives.
        /// </summary>
        private IEnumerable<ClockEventAttachment> MergeAttachments(IEnumerable<ClockEventAttachment> firstSet, IEnumerable<ClockEventAttachment> secondSet)
        {
            return firstSet.EmptyIfNull()
                .Concat(secondSet.EmptyIfNull())
                .DistinctBy(a => a.AttachmentId)
                .EmptyIfNull();
        }
    }
}
