/*
 * Pushes individual clock-event changes to the server as soon as application messages announce
 * them: bound GPS locations, added and deleted attachments, and started or ended breaks.
 * OnInitialize wires one handler per message type to the dispatcher. The handlers are async void,
 * so they log and report exceptions through the logger and reporting service instead of letting
 * them reach the subscription. Breaks are first stamped with the current location and saved
 * locally whether or not a connection exists, then posted one at a time. Returned server ids are
 * written back into the matching clock event, and the time clock is reloaded so its context shows
 * the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Autofac;
using Serilog;
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.System;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.WebApi;
using VelraNia.Mobile.Domain.ApplicationMessages;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.GpsTrak;

namespace VelraNia.Mobile.Core.Handlers
{
    using GpsTrakLocationModel = VelraNia.Mobile.Models.GpsTrakLocationModel;

    public class OneOffSyncHandler : ApplicationHandler
    {
        private readonly IClockEventSyncApi _clockEventSyncApi;
        private readonly IDataAccess<ClockEvent> _clockEventDataAccess;
        private readonly IDataAccess<ClockEventBreak> _clockEventBreakDataAccess;
        private readonly IDataAccess<ClockEventLocation> _clockEventLocationDataAccess;
        private readonly ILocationService _locationService;
        private readonly ILogger _logger;
        private readonly INetworkMonitor _networkMonitor;
        private readonly ITimeClock _timeClock;
        private readonly IReportingService _reportingService;

        public OneOffSyncHandler(IClockEventSyncApi clockEventSyncApi, 
            IDataAccess<ClockEvent> clockEventDataAccess, 
            IDataAccess<ClockEventBreak> clockEventBreakDataAccess,
            IDataAccess<ClockEventLocation> clockEventLocationDataAccess,
            ILocationService locationService,
            ILogger logger,
            INetworkMonitor networkMonitor,
            ITimeClock timeClock,
            IReportingService reportingService)
        {
            _clockEventSyncApi = clockEventSyncApi;
            _clockEventDataAccess = clockEventDataAccess;
            _clockEventBreakDataAccess = clockEventBreakDataAccess;
            _clockEventLocationDataAccess = clockEventLocationDataAccess;
            _locationService = locationService;
            _logger = logger;
            _networkMonitor = networkMonitor;
            _timeClock = timeClock;
            _reportingService = reportingService;
        }

        /// <summary>
        /// Each call adds another subscription per message type, so this must run once per handler
        /// instance or every message would be handled repeatedly.
        /// </summary>
        public override void OnInitialize(IComponentContext context)
        {
            var messageDispatcher = context.Resolve<ApplicationMessageDispatcher>();
            messageDispatcher.OfType<BreaksChangedMessage>().Subscribe(OnBreaksChanged);
            messageDispatcher.OfType<AttachmentsAddedMessage>().Subscribe(OnAttachmentsAdded);
            // Deletions whose ServerClockEventId is 0 never reach OnAttachmentDeleted, because the
            // server request addresses the attachment through that id.
            messageDispatcher.OfType<AttachmentDeletedMessage>().Where(a => a.ServerClockEventId != 0).Subscribe(OnAttachmentDeleted);
            messageDispatcher.OfType<GpsTrakLocationBoundMessage>().Subscribe(OnLocationBound);
        }


        /// <summary>
        /// Posts one bound location to the server and stores the id the server returns. Nothing
        /// happens offline or when the location's ClockEventId is 0, because the post addresses the
        /// clock event by that id.
        /// </summary>
        private async void OnLocationBound(GpsTrakLocationBoundMessage locationMessage)
        {
            if (_networkMonitor.CurrentStatus.HasConnection == false)
                return;

            var syncEntity = locationMessage.ClockEventLocation;

            if (syncEntity.ClockEventId == 0)
                return;

            try
            {
                var clockLocation = locationMessage.ClockEventLocation;
                var model = new GpsTrakLocationModel
                {
                    Accuracy = (decimal)clockLocation.Accuracy,
                    Latitude = (decimal)clockLocation.Latitude,
                    Longitude = (decimal)clockLocation.Longitude,
                    Status = locationMessage.GpsTrakLocation.Status.ToPositionStatus(),
                    TimeStamp = locationMessage.GpsTrakLocation.TimeStamp,
                    TimeZoneOffset = clockLocation.TimeZoneOffset,
                    TimeZoneId = clockLocation.TimeZoneId,
                };

                // Only messages sent by a concrete TimeClock are posted; any other sender is
                // ignored without logging, since the request needs that clock's Identifyer and the
                // reload below needs the instance.
                if (locationMessage.Sender is TimeClock timeClock)
                {
                    var newId = await _clockEventSyncApi.PostGpsTrakLocationAsync(model, clockLocation.ClockEventId, timeClock.Identifyer);
                    // A null result leaves the local row unchanged, so the location keeps its
                    // previous ClockEventLocationId and the clock is not reloaded.
                    if (newId != null)
                    {
                        clockLocation.ClockEventLocationId = (int)newId;
                        _clockEventLocationDataAccess.Update(clockLocation);

                        // The reload happens only after the local update, so listeners that react
                        // to ClockEventLocationSynced read the stored server id.
                        await timeClock.ReloadAsync(ContextEventType.ClockEventLocationSynced);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "OneOffSyncHandler.OnLocationBound");
                _reportingService.HandledException(e);
            }
        }


        /// <summary>
        /// Sends newly added attachments to the server, one request per clock event.
        /// </summary>
        private async void OnAttachmentsAdded(AttachmentsAddedMessage attachmentMessage)
        {
            if (_networkMonitor.CurrentStatus.HasConnection == false)
                return;

            try
            {
                if(attachmentMessage.Sender is TimeClock timeClock)
                {
                    // Attachments with a ClockEventId of 0 or below are dropped. For example,
                    // clock event ids 5, 5, 7 and 0 give two groups: key 5 with two entries and
                    // key 7 with one.
                    var attachments = attachmentMessage.Attachments
                        .Where(a => a.ClockEventId > 0)
                        .GroupBy(a => a.ClockEventId);

                    foreach (var attachmentGroup in attachments)
                    {
                        var models = from model in attachmentGroup
                                     select new ClockEventAttachmentModel
                                     {
                                         AttachmentId = model.AttachmentId,
                                         ClockEventId = model.ClockEventId
                                     };

                        // The groups are posted in sequence. If one request throws, the remaining
                        // groups are not sent, and the catch below only logs and reports the
                        // error.
                        await _clockEventSyncApi.PostClockEventAttachments(attachmentGroup.Key, models, timeClock.Identifyer);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "OneOffSyncHandler.OnAttachmentAdded");
                _reportingService.HandledException(e);
            }
        }

        /// <summary>
        /// Removes one attachment on the server. Unlike the other handlers, its catch reports the
        /// exception without writing to the log.
        /// </summary>
        private async void OnAttachmentDeleted(AttachmentDeletedMessage message)
        {
            if (message == null)
                return;

            if (_networkMonitor.CurrentStatus.HasConnection == false)
                return;

            try
            {
                if (message.Sender is TimeClock timeClock)
                {
                    await _clockEventSyncApi.DeleteClockEventAttachment(message.ServerClockEventId, message.AttachmentId, timeClock.Identifyer);
                }
            }
            catch (Exception e)
            {
                _reportingService.HandledException(e);
            }
        }

        /// <summary>
        /// Works in two phases. First it stamps every started and ended break with the present
        /// location and saves them locally. Then, when online, it posts each break and copies the
        /// returned server ids onto the locally stored clock events.
        /// </summary>
        private async void OnBreaksChanged(BreaksChangedMessage changes)
        {
            var allBreaks = new List<ClockEventBreak>();

            // Update breaks with location info
            try
            {
                var currentLocation = await _locationService.GetPresentLocation(30);
                // An invalid fix is reported but does not stop the update. The affected breaks
                // keep their coordinates and receive the Invalid position status instead.
                if (currentLocation.HasValidCoordinates == false)
                {
                    _reportingService.InvalidLocation(currentLocation, "Break");
                }

                var positionStatus = currentLocation.Status.ToPositionStatus();

                // One location reading is shared by every break in both lists, so all start and
                // end points from a single message get the same coordinates.
                foreach (var br in changes.BreaksStarted)
                {
                    if (currentLocation.HasValidCoordinates)
                    {
                        br.StartLat = currentLocation.Latitude;
                        br.StartLong = currentLocation.Longitude;
                        br.StartAccuracy = currentLocation.Accuracy;
                        br.StartPositionStatus = positionStatus;
                    }
                    else
                    {
                        br.StartPositionStatus = GpsTrakLocation.LocationStatus.Invalid.ToPositionStatus();
                    }

                    allBreaks.Add(br);
                }

                foreach (var br in changes.BreaksEnded)
                {
                    if (currentLocation.HasValidCoordinates)
                    {
                        br.EndLat = currentLocation.Latitude;
                        br.EndLong = currentLocation.Longitude;
                        br.EndAccuracy = currentLocation.Accuracy;
                        br.EndPositionStatus = positionStatus;
                    }
                    else
                    {
                        br.EndPositionStatus = GpsTrakLocation.LocationStatus.Invalid.ToPositionStatus();
                    }

                    allBreaks.Add(br);
                }

                if (!allBreaks.IsNullOrEmpty())
                {
                    _clockEventBreakDataAccess.UpdateAll(allBreaks);
                }
            }
            catch (Exception ex)
            {
                // In the case where we can't get the location or 
                // there is a database error. We don't want to throw 
                // and halt the rest of the operation
                _logger.Error(ex, $"{nameof(OneOffSyncHandler)}.{nameof(OnBreaksChanged)} - Location");
                // If the location lookup itself throws, allBreaks is still empty. Phase two then
                // posts nothing and skips the reload.
                _reportingService.HandledException(ex);
            }

            // Sync with server
            if (_networkMonitor.CurrentStatus.HasConnection == false)
            {
                // Reload the time clock and exit
                if (!allBreaks.IsNullOrEmpty())
                {
                    // This reload sits outside any try/catch, so an exception here is not logged
                    // by this handler.
                    await _timeClock.ReloadAsync(ContextEventType.ClockEventLocationSynced);
                }
                return;
            }

            try
            {
                var clockEventListUpdate = new List<ClockEvent>();
                var clockEventListIdHashSet = new HashSet<int>();

                var allBreaksArray = allBreaks.ToArray();
                var localClockEventIdHashSet = allBreaksArray.Select(a => a.LocalClockEventId).ToHashSet();
                List<ClockEvent> clockEventList;
                // Below 900 distinct local ids, the filter is passed to the data access query. At
                // 900 or more, every clock event is loaded and filtered in memory instead.
                if (localClockEventIdHashSet.Count < 900)
                {
                    clockEventList = _clockEventDataAccess.Get(_ => localClockEventIdHashSet.Contains(_.LocalId)).ToList();
                }
                else
                {
                    clockEventList = _clockEventDataAccess.Get().Where(a => localClockEventIdHashSet.Contains(a.LocalId)).ToList();
                }

                foreach (var clockEventBreakSync in allBreaksArray)
                {
                    // Each break is posted in its own request. The result maps a server
                    // ClockEventId (Key) to the new ClockEventBreakId (Value).
                    var breakResult = await _clockEventSyncApi.PostBreaksAsync(
                        new List<BreakModel> { clockEventBreakSync.ToModel() }, _timeClock.Identifyer);

                    if (breakResult.IsNullOrEmpty() == false)
                    {
                        foreach (var br in breakResult)
                        {
                            var clockEventId = br.Key;
                            var clockEventBreakId = br.Value;

                            // The list was loaded by local id but is searched by server
                            // ClockEventId, so a clock event without a matching server id is
                            // skipped and its break stays unsynced.
                            var clockEvent = clockEventList.FirstOrDefault(a => clockEventId == a.ClockEventId);
                            if (clockEvent != null)
                            {
                                // A clock event with no breaks takes the posted break as its only
                                // break. Otherwise the stored break is matched on its Start value
                                // formatted with the invariant culture. That format has no
                                // fractional seconds, so starts of 09:15:30.2 and 09:15:30.9
                                // compare as equal. If nothing matches, no break is marked as
                                // synced.
                                if (clockEvent.Breaks.IsNullOrEmpty())
                                {
                                    clockEventBreakSync.ClockEventBreakId = clockEventBreakId;
                                    clockEventBreakSync.IsSynced = true;
                                    clockEvent.Breaks = new List<ClockEventBreak> { clockEventBreakSync };
                                }
                                else
                                {
                                    var startString = clockEventBreakSync.Start.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                    var clockEventBreakMatch =
                                        clockEvent.Breaks.FirstOrDefault(a => startString == a.Start.ToString(System.Globalization.CultureInfo.InvariantCulture));
                                    if (clockEventBreakMatch != null)
                                    {
                                        clockEventBreakMatch.ClockEventBreakId = clockEventBreakId;
                                        clockEventBreakMatch.IsSynced = true;
                                    }
                                }

                                // The hash set keeps a clock event that receives several breaks
                                // from being added, and later saved, more than once.
                                if (clockEventListIdHashSet.Contains(clockEventId) == false)
                                {
                                    clockEventListUpdate.Add(clockEvent);
                                    clockEventListIdHashSet.Add(clockEventId);
                                }
                            }
                        }
                    }
                    else
                    {
                        // An empty result triggers the cleanup of breaks whose dates are too
                        // early, since those are treated as the cause of the rejected post.
                        CheckBadClockEventBreakData();
                    }
                }

                // Update the Marked Synced in DB
                if (!clockEventListUpdate.IsNullOrEmpty())
                {
                    _clockEventDataAccess.UpdateAll(clockEventListUpdate);
                }

                // Reload the time clock
                if (!clockEventListUpdate.IsNullOrEmpty() || !allBreaks.IsNullOrEmpty())
                {
                    // The reload runs whenever any break was handled, even if the server returned
                    // no ids, so locally stamped locations still reach the time clock.
                    await _timeClock.ReloadAsync(ContextEventType.Synced);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"ClockEventBreakChangedHandler.{nameof(OnBreaksChanged)} - Sync");
                // Cleanup also runs after a failed request, so breaks with bad dates are deleted
                // rather than retried on every later change.
                CheckBadClockEventBreakData();

                _reportingService.HandledException(ex);
            }
        }

        /// <summary>
        /// Reports and deletes unsynced breaks whose start or end
        /// lies before the earliest date the server accepts.
        /// </summary>
        private void CheckBadClockEventBreakData()
        {
            // A break still at the default DateTime of 0001-01-01 falls before this cutoff and is
            // removed.
            var cutoffDate = new DateTime(1753, 1, 2);

            // Only the IsSynced filter is passed to the data access query; the date comparison
            // runs in memory after ToList.
            var results = _clockEventBreakDataAccess.Get(_ => _.IsSynced == false).ToList()
                .Where(a => a.Start < cutoffDate || (a.End.HasValue && a.End < cutoffDate)).ToArray();

            if (!results.IsNullOrEmpty())
            {
                foreach (var item in results)
                {
                    // Each offending break is logged and reported on its own, with its ids and
                    // dates as properties, before all of them are deleted together.
                    const string exMessage = "Synchronizer.PostClockEvents - Invalid Start on ClockEventBreak";
                    _logger.Error(exMessage);

                    var properties = new Dictionary<string, string>
                    {
                        { "LocalClockEventBreakId", item.Id.ToString() },
                        { "ClockEventBreakId", item.ClockEventBreakId.ToString() },
                        { "LocalClockEventId", item.LocalClockEventId.ToString() },
                        { "ClockEventId", item.ClockEventId.ToString() },
                        { "Start", item.Start.ToString(System.Globalization.CultureInfo.InvariantCulture) }
                    };

                    if (item.End.HasValue)
                    {
                        properties.Add("End", item.End.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                    _reportingService.HandledException(exMessage, properties);
                }

                // Deletion is local only. These breaks were never synced, so no server request is
                // made for them.
                _clockEventBreakDataAccess.DeleteAll(results);
            }
        }
    }
}
