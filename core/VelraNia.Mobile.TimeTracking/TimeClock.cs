/*
 * Keeps an in-memory view of which employees are clocked in or on break, and turns clock-in,
 * clock-out, break, note, attachment, location and attestation actions into local store writes.
 * Each public action runs on the thread pool, writes clock events, breaks and duration records,
 * then calls ReloadAsync. ReloadAsync rebuilds one EmployeeState per visible employee from the
 * open clock events and publishes it with an event type through a BehaviorSubject, so the current
 * context and its stream always match the latest reload. Push notifications for synced clock data
 * also trigger a reload, which forces the employee list to be fetched again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Subjects;
using System.Text;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.ApplicationMessages;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.Common;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.TimeTracking.States;
using Serilog;

namespace VelraNia.Mobile.TimeTracking
{
    /// <summary>
    /// Implements ITimeClock. The employee cache fields at the bottom of the class are read and
    /// replaced only by ReloadAsync.
    /// </summary>
    public class TimeClock : ITimeClock
    {
        private readonly IKeyValueStore _keyValueStore;
        private readonly IDataAccess<ClockEvent> _clockEventDataAccess;
        private readonly IDataAccess<ClockEventRecord> _clockEventRecordDataAccess;
        private readonly IDataAccess<ClockEventFaceAttachment> _clockEventFaceAttachmentDataAccess;
        private readonly ApplicationMessageDispatcher _messageDispatch;
        private readonly IReportingService _reportingService;
        private readonly IEmployeeService _employeeService;
        private readonly IJobService _jobService;
        private readonly ILogger _logger;
        /// <summary>
        /// Called on every reload and clock-in rather than read once, so a sign-in or sign-out
        /// after construction takes effect on the next call.
        /// </summary>
        private readonly Func<User> _getUser;
        /// <summary>
        /// Holds the latest context package and replays it to each new subscriber; CurrentContext
        /// and the indexers read its Value directly.
        /// </summary>
        private readonly BehaviorSubject<ContextEventPackage> _clockEventContextSubject;
        private readonly IPushObjectEventNotification _pushObjectEventNotification;
        /// <summary>
        /// Subscription to the push queue. It is kept so the handle stays referenced for the
        /// object's lifetime.
        /// </summary>
        private IDisposable _pushObjectEventObs;

        public TimeClock(
            IKeyValueStore keyValueStore,
            IDataAccess<ClockEvent> clockEventDataAccess,
            IDataAccess<ClockEventRecord> clockEventRecordDataAccess,
            IDataAccess<ClockEventFaceAttachment> clockEventFaceAttachmentDataAccess,
            ApplicationMessageDispatcher messageDispatch,
            IReportingService reportingService,
            IEmployeeService employeeService,
            IJobService jobService,
            ILogger logger,
            Func<User> funcUser,
            IPushObjectEventNotification pushObjectEventNotification)
        {
            _keyValueStore = keyValueStore;
            _clockEventDataAccess = clockEventDataAccess;
            _clockEventRecordDataAccess = clockEventRecordDataAccess;
            _clockEventFaceAttachmentDataAccess = clockEventFaceAttachmentDataAccess;
            _messageDispatch = messageDispatch;
            _reportingService = reportingService;
            _employeeService = employeeService;
            _jobService = jobService;
            _logger = logger;
            _getUser = funcUser;
            _pushObjectEventNotification = pushObjectEventNotification;
            // Seeds the subject with an empty context so CurrentContext is never null before the
            // first reload finishes.
            _clockEventContextSubject = new BehaviorSubject<ContextEventPackage>(new ContextEventPackage(new ClockEventContext(Enumerable.Empty<EmployeeState>()), ContextEventType.InitialLoad));
            // The identifier must be set before the first reload, because it comes from the
            // key-value store rather than from the employee data.
            Identifyer = GetIdentifyer();
            // Blocks until the first reload is done, so the context is populated as soon as the
            // constructor returns.
            Task.Run(async () => await this.ReloadAsync(ContextEventType.InitialLoad)).Wait();

            // Only these three sync object types cause a reload; push events of any other type are
            // ignored.
            var pushObjectEventList = new List<MobileAppObjectSyncType>()
            {
                MobileAppObjectSyncType.ClockEvent,
                MobileAppObjectSyncType.ClockEventBreak,
                MobileAppObjectSyncType.ClockEventAttachment
            };

            _pushObjectEventObs?.Dispose();
            _pushObjectEventObs = _pushObjectEventNotification.Queue.Subscribe(async (PushObjectEvent state) =>
            {
                if (state.IsType(pushObjectEventList))
                {
                    try
                    {
                        // ClockEventStateSynced also makes ReloadAsync fetch the employee list
                        // again, not just the open clock events.
                        await ReloadAsync(ContextEventType.ClockEventStateSynced);
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged and swallowed here because nothing awaits this
                        // subscriber, so an exception would otherwise go unobserved.
                        _logger.Error(ex, "Reload after push object event failed.");
                    }
                }
            });
        }

        public string Identifyer { get; set; }

        public IObservable<ContextEventPackage> ContextEvent => _clockEventContextSubject;

        public ClockEventContext CurrentContext => _clockEventContextSubject.Value.Context;

        /// <summary>
        /// Changes the event type of the current package in place without publishing a new one.
        /// Later subscribers that receive the replayed value will see InitialLoad instead of the
        /// last action's type.
        /// </summary>
        public void ResetContextEventState()
        {
            _clockEventContextSubject.Value.EventType = ContextEventType.InitialLoad;
        }

        /// <summary>
        /// Refreshes the cached employee list when needed, then builds a fresh context from the
        /// open clock events of those employees and publishes it with the given event type.
        /// </summary>
        public async Task ReloadAsync(ContextEventType eventType)
        {
            try
            {
                var sessionUser = _getUser();
                if (sessionUser.IsAuthenticated)
                {
                    var id = sessionUser.EmployeeId;
                    // The employee list is fetched again only when the signed-in employee changed,
                    // a sync event arrived, or nothing is cached yet. Clock actions by the same
                    // user reuse the cached list.
                    if (id != _employeeId || eventType == ContextEventType.ClockEventStateSynced || _employeeList.IsNullOrEmpty())
                    {
                        var employee = await _employeeService.GetEmployeeAsync(id).ConfigureAwait(false);
                        // If the employee lookup returns null, the previous cache is left as it
                        // was, including the old _employeeId.
                        if (employee != null)
                        {
                            _employeeId = id;
                            var permission = employee.Permissions;
                            // Viewers and crew managers see every managed employee. Any other user
                            // sees only themselves.
                            if (permission != null && (permission.ViewWhosWorking || permission.MobileCrewManage || EmployeePermission.KioskRoleAdmin.Equals(permission.KioskRole)))
                            {
                                var managedEmployees = await _employeeService.GetManagedEmployeesAsync();
                                _employeeList = managedEmployees.ToList();

                                // The manager is added to the list if the managed list does not
                                // already contain them, so their own state is always present.
                                if (_employeeList.Where(b => b.EmployeeId == _employeeId).IsNullOrEmpty())
                                {
                                    _employeeList.Add(employee);
                                }
                            }
                            else
                            {
                                _employeeList = new List<Employee>() { employee };
                            }
                            _employeeIdHashSet = _employeeList.Select(b => b.EmployeeId).ToHashSet();
                        }
                    }
                }
                else
                {
                    // After sign-out the cache is cleared, so the context published below holds no
                    // employees.
                    _employeeId = -1;
                    _employeeList = new List<Employee>();
                    _employeeIdHashSet = new HashSet<int>();
                }

                Dictionary<int, List<ClockEvent>> clocksInProgress;
                // Below 900 ids the id filter is part of the Get predicate. Otherwise every open
                // event is fetched and the id filter is applied in memory. Both branches give the
                // same result.
                if (_employeeIdHashSet.Count < 900)
                {
                    // End == null marks an event that is still running. Events are grouped into
                    // lists keyed by EmployeeId.
                    clocksInProgress = _clockEventDataAccess.Get(_ => _.End == null && _employeeIdHashSet.Contains(_.EmployeeId)).ToSafeDictionaryOfLists(_ => _.EmployeeId);
                }
                else
                {
                    clocksInProgress = _clockEventDataAccess.Get(_ => _.End == null).Where(b => _employeeIdHashSet.Contains(b.EmployeeId)).ToSafeDictionaryOfLists(_ => _.EmployeeId);

                }
                // ToList forces the lazy GenerateStates loop to run once here, before the package
                // is published.
                var employeeStates = GenerateStates(clocksInProgress, _employeeList).ToList();
                _clockEventContextSubject.OnNext(new ContextEventPackage(new ClockEventContext(employeeStates), eventType));
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// All three indexers read the latest published context, so they reflect the last completed
        /// reload.
        /// </summary>
        public EmployeeState this[int employeeId] => _clockEventContextSubject.Value.Context[employeeId];

        public EmployeeState this[Employee emp] => _clockEventContextSubject.Value.Context[emp.EmployeeId];

        public EmployeeState this[EmployeeAppModel emp] => _clockEventContextSubject.Value.Context[emp.EmployeeId];

        /// <summary>
        /// Wraps the single id in an array and uses the list overload.
        /// </summary>
        public async Task ClockIn(int employeeId, Job job, TaskCode task, byte eventType, string notes = null, FaceCapture faceCapture = null, IEnumerable<Attachment> attachments = null, int? actingEmployeeId = null)
        {
            await ClockIn(new[] { employeeId }, job, task, eventType, notes, faceCapture, attachments, actingEmployeeId);
        }

        public async Task ClockIn(IEnumerable<int> employeeIds, Job job, TaskCode task, byte eventType, string notes = null, FaceCapture faceCapture = null, IEnumerable<Attachment> attachments = null, int? actingEmployeeId = null)
        {
            // The stamp is taken once here, so every employee in the batch gets exactly the same
            // start time.
            await ClockInEmployees(DateTime.UtcNow, employeeIds, job, task, eventType, notes, faceCapture, attachments, actingEmployeeId);
        }

        public async Task ClockOut(ClockEventEmployeeState state, FaceCapture faceCapture = null)
        {
            // A null state is passed on as a null list, not as an array that holds null.
            await ClockOut(state == null ? null : new ClockEventEmployeeState[] { state }, faceCapture);
        }

        public async Task ClockOut(IEnumerable<ClockEventEmployeeState> states, FaceCapture faceCapture = null)
        {
            // The writes are synchronous. ReloadAsync runs after them so the published context
            // already shows the employees as clocked out.
            await Task.Run(async () =>
            {
                ClockOutEmployees(DateTime.UtcNow, states, faceCapture);
                await ReloadAsync(ContextEventType.ClockOut);
                _reportingService.ClockedOut();
            });
        }

        public async Task StartBreak(ClockEventEmployeeState state)
        {
            // A null state is passed on as a null list, as in ClockOut.
            await StartBreaks(state == null ? null : new ClockEventEmployeeState[] { state });
        }

        public async Task StartBreaks(IEnumerable<ClockEventEmployeeState> states)
        {
            await StartEmployeeBreaks(DateTime.UtcNow, states);
        }

        public async Task EndBreak(OnBreakState state)
        {
            await EndBreaks(state == null ? null : new OnBreakState[] { state });
        }

        public async Task EndBreaks(IEnumerable<OnBreakState> states)
        {
            await Task.Run(async () =>
            {
                // Breaks are closed before the reload, so the published context no longer shows
                // them as open. The message lists only closed breaks; its started list is null.
                var closedBreaks = EndEmployeeBreaks(DateTime.UtcNow, states);
                await ReloadAsync(ContextEventType.BreakEnded);

                var messageModel = new BreaksChangedMessage(this, null, closedBreaks);
                _messageDispatch.Post(messageModel);
                _reportingService.BreakEnded();
            });
        }

        public async Task BindNotes(ClockEventEmployeeState state, string notes)
        {
            await Task.Run(async () =>
            {
                // Looks up the stored event by the state's LocalId. An unknown id throws before
                // any write happens.
                var ce = GetClockEvent(state);
                ce.Notes = notes;
                _clockEventDataAccess.Update(ce);
                await ReloadAsync(ContextEventType.NotesBind);
            });
        }

        /// <summary>
        /// Adds one attachment link per attachment to the stored event and saves the event once
        /// after the loop. An empty list still saves, reloads and posts an empty message. The list
        /// is enumerated directly, so it must not be null.
        /// </summary>
        public async Task BindAttachments(ClockEventEmployeeState state, IEnumerable<Attachment> attachments)
        {
            await Task.Run(async () =>
            {
                var ce = GetClockEvent(state);
                var boundAttachments = new List<ClockEventAttachment>();
                foreach (var att in attachments)
                {
                    // The link carries both the server ClockEventId and the device LocalId of the
                    // event, so it can be matched either way.
                    var attachment = new ClockEventAttachment()
                    {
                        Attachment = att,
                        AttachmentId = att.AttachmentId,
                        LocalClockEventId = ce.LocalId,
                        ClockEventId = ce.ClockEventId
                    };
                    if (ce.Attachments == null)
                    {
                        ce.Attachments = new List<ClockEventAttachment>() { attachment };
                    }
                    else
                    {
                        ce.Attachments.Add(attachment);
                    }
                    boundAttachments.Add(attachment);
                }
                _clockEventDataAccess.Update(ce);
                await ReloadAsync(ContextEventType.AttachmentBind);
                _messageDispatch.Post(new AttachmentsAddedMessage(this, boundAttachments));
            });
        }

        /// <summary>
        /// Removes every link with the given attachment id. If the event has no attachments,
        /// nothing is saved, reloaded or posted. If the event has attachments but none matches, the
        /// event is still saved and the deleted message is still posted.
        /// </summary>
        public async Task UnbindAttachment(ClockEventEmployeeState state, Guid attachmentId)
        {
            await Task.Run(async () =>
            {
                var ce = GetClockEvent(state);
                if (!ce.Attachments.IsNullOrEmpty())
                {
                    ce.Attachments = ce.Attachments.Where(att => att.AttachmentId != attachmentId).ToList();
                    _clockEventDataAccess.Update(ce);
                    await ReloadAsync(ContextEventType.AttachmentUnbind);
                    _messageDispatch.Post(new AttachmentDeletedMessage(this, ce.ClockEventId, attachmentId));
                }
            });
        }

        public async Task BindLocation(ClockedInState state, GpsTrakLocation location)
        {
            await Task.Run(async () =>
            {
                // Only a ClockedInState is accepted, so locations are attached to a running event.
                var ce = GetClockEvent(state);
                // The offset and zone are the device's at the moment of binding, not at the
                // location's TimeStamp.
                var utcOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
                var timeZoneId = TimeZoneInfo.Local.Id;
                var cLocation = new ClockEventLocation()
                {
                    Accuracy = location.Accuracy,
                    ClockEventId = ce.ClockEventId,
                    EmployeeId = ce.EmployeeId,
                    Latitude = location.Latitude,
                    Longitude = location.Longitude,
                    LocalClockEventId = ce.LocalId,
                    TimeStamp = location.TimeStamp,
                    TimeZoneOffset = utcOffset,
                    TimeZoneId = timeZoneId
                };
                if (ce.Locations == null)
                {
                    ce.Locations = new List<ClockEventLocation>() { cLocation };
                }
                else
                {
                    ce.Locations.Add(cLocation);
                }
                _clockEventDataAccess.Update(ce);
                await ReloadAsync(ContextEventType.LocationBind);
                // The message carries both the stored ClockEventLocation and the original GPS
                // reading.
                _messageDispatch.Post(new GpsTrakLocationBoundMessage(this, cLocation, location));
            });
        }

        /// <summary>
        /// Replaces any earlier responses on the event with the given ones. A null event throws. An
        /// empty or missing response list returns without saving or reloading.
        /// </summary>
        public async Task BindAttestionResponses(ClockEvent ce, IEnumerable<Domain.Attestation.Response> responses)
        {
            if(ce == null)
            {
                throw new ArgumentNullException(nameof(ce));
            }
            if(responses.IsNullOrEmpty())
            {
                return;
            }
            await Task.Run(async () =>
            {
                ce.AttestationResponses = responses.ToArray();
                _clockEventDataAccess.Update(ce);
                await ReloadAsync(ContextEventType.AttestationResponseBind);
            });
        }

        /// <summary>
        /// Sums the Duration of the employee's closed records whose start falls on one local day.
        /// For a clocked-in state, the day is the local date of that clock event's start; otherwise
        /// it is today. For example, an event started at 02:00 UTC on a device at UTC-05:00 gives a
        /// local start of 21:00 the day before, so records from that earlier day are summed.
        /// </summary>
        public TimeSpan GetDailyDurationForEmployee(int employeeId, EmployeeState state)
        {
            // Only closed records count. The record of the clock event still running is not
            // included.
            var recordList = _clockEventRecordDataAccess.Get(_ => _.EmployeeId == employeeId && _.End != null).ToList();
            if (recordList.IsNullOrEmpty())
            {
                return TimeSpan.Zero;
            }

            DateTime localDate = DateTime.Now.Date;
            if (state is ClockEventEmployeeState cees)
            {
                DateTime utcTime = GetUTCState(cees);
                localDate = utcTime.ToLocalTime().Date;
            }
         
            var recordsToday = recordList.Where(b =>
            {
                var localTime = b.Start.ToLocalTime();
                return localTime.Date == localDate;
            }).ToList();

            if(recordsToday.IsNullOrEmpty())
            {
                return TimeSpan.Zero;
            }
            return TimeSpan.FromTicks(recordsToday.Sum(b => b.Duration.Ticks));
        }

        /// <summary>
        /// Relabels a start time that is not marked UTC as UTC without shifting it. For example,
        /// 08:00 Unspecified becomes 08:00 Utc rather than being converted from local time.
        /// </summary>
        private DateTime GetUTCState(ClockEventEmployeeState cees)
        {
           return cees.ClockEvent.Start.Kind != DateTimeKind.Utc ? DateTime.SpecifyKind(cees.ClockEvent.Start, DateTimeKind.Utc) : cees.ClockEvent.Start;
        }

        /// <summary>
        /// Clocks in each listed employee at one UTC stamp. Anyone in the list who is already
        /// clocked in is clocked out first at the same stamp and linked as the previous event. The
        /// method then inserts the new events and their duration records and reloads with ClockIn.
        /// </summary>
        private async Task ClockInEmployees(DateTime utcStamp, IEnumerable<int> employeeIdList, Job job, TaskCode task, byte eventType, string notes, FaceCapture faceCapture, IEnumerable<Attachment> attachmentList, int? actingEmployeeId)
        {
            VerifyUtcKind(utcStamp);
            if (employeeIdList.IsNullOrEmpty())
            {
                // An empty id list changes nothing but still publishes a reload tagged NoOp.
                await Task.Run(async () => await ReloadAsync(ContextEventType.NoOp));
                return;
            }
            // Job and task are checked only after the empty-list case, so an empty call with a
            // null job does not throw.
            if (job == null)
            {
                throw ArgumentNullError(nameof(job));
            }
            if (task == null)
            {
                throw ArgumentNullError(nameof(task));
            }
            await Task.Run(async () =>
            {
                // ToDictionary throws if two clocked-in states share an employee id.
                var employeeStateDictionary = CurrentContext.ForOnly(employeeIdList).OfType<ClockEventEmployeeState>().ToDictionary(b => b.Employee.EmployeeId);
                if (!employeeStateDictionary.IsNullOrEmpty())
                {
                    // Closing the old events at the same stamp makes each new event start exactly
                    // when the previous one ends.
                    ClockOutEmployees(utcStamp, employeeStateDictionary.Values, faceCapture);
                }
                var jobName = job.NameTrim;
                var jobNumber = job.JobNumberTrim;
                var taskCode = task.CodeTrim;
                var taskName = task.NameTrim;
                // Local ids of the events just closed. They are used below to find the stored
                // copies that need a task-switch update.
                var localIdHashSet = employeeStateDictionary.Select(b => b.Value.ClockEvent.LocalId).ToHashSet();

                Dictionary<int, ClockEvent> clocksMap;
                // The same 900-id split as in ReloadAsync: the filter goes into the query below
                // that count and is applied in memory above it.
                if (localIdHashSet.Count < 900)
                {
                    clocksMap = _clockEventDataAccess.Get(_ => localIdHashSet.Contains(_.LocalId)).ToDictionary(b => b.LocalId);
                }
                else
                {
                    clocksMap = _clockEventDataAccess.Get().Where(b => localIdHashSet.Contains(b.LocalId)).ToDictionary(b => b.LocalId);
                }

                var clocksList = new List<ClockEvent>();
                var updateList = new List<ClockEvent>();
                // Stays -1 when no one is signed in, so no employee's last-used job is updated.
                var currentEmployeeIdIfUser = -1;

                User sessionUser = _getUser();
                if (sessionUser.IsAuthenticated)
                {
                    currentEmployeeIdIfUser = sessionUser.EmployeeId;
                }

                // Clears the cached time zone data so Local reflects any zone change made on the
                // device while the app was running.
                TimeZoneInfo.ClearCachedData();
                var timeZoneId = TimeZoneInfo.Local.Id;
                var tzOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);

                foreach (var id in employeeIdList)
                {
                    // MapAttachments is called again for each employee, so each new event gets its
                    // own link objects, all with the default ids of 0.
                    var c = new ClockEvent()
                    {
                        ActingEmployeeId = actingEmployeeId,
                        Attachments = MapAttachments(attachmentList).ToList(),
                        EmployeeId = id,
                        EndPositionPending = false,
                        EventType = eventType,
                        IsFromThisDevice = true,
                        IsSynced = false,
                        Job = job,
                        JobId = job.JobId,
                        JobName = jobName,
                        JobNumber = jobNumber,
                        Notes = notes,
                        Start = utcStamp,
                        StartPositionPending = true,
                        Task = task,
                        TaskCode = taskCode,
                        TaskId = task.TaskId,
                        TaskName = taskName,
                        StartTimeZoneId = timeZoneId,
                        StartTimeZoneOffset = tzOffset,
                    };
                    if (employeeStateDictionary.TryGetValue(id, out var clockedOutState))
                    {
                        c.PreviousClockEventId = clockedOutState.ClockEvent.ClockEventId;
                        c.LocalPreviousClockEventId = clockedOutState.ClockEvent.LocalId;
                        // Add stuff for task switches
                        if (job.JobId == clockedOutState.ClockEvent.JobId && task.TaskId != clockedOutState.ClockEvent.TaskId)
                        {
                            c.IsTaskSwitch = true;
                            if (clocksMap.TryGetValue(clockedOutState.ClockEvent.LocalId, out var clockEventWithTaskSwitch))
                            {
                                // The stored previous event is marked so its clock-out is hidden,
                                // and it is saved in the batch update below.
                                clockEventWithTaskSwitch.ShowClockoutOnTimeline = false;
                                updateList.Add(clockEventWithTaskSwitch);
                            }
                        }
                    }
                    if (id == currentEmployeeIdIfUser)
                    {
                        // Only the signed-in employee's last-used job and task are recorded, even
                        // when clocking in a crew.
                        _jobService.UpdateJobAndTaskLastUsedForEmployee(id, job, task);
                    }
                    clocksList.Add(c);
                }

                if (!clocksList.IsNullOrEmpty())
                {
                    _clockEventDataAccess.InsertAll(clocksList);
                }
                if (!updateList.IsNullOrEmpty())
                {
                    _clockEventDataAccess.UpdateAll(updateList);
                }

                var faceCaptureList = new List<ClockEventFaceAttachment>();
                var recordList = new List<ClockEventRecord>();

                // Face links and records are built after InsertAll, so they read each event's
                // LocalId as it stands after the insert.
                foreach (var ce in clocksList)
                {
                    if (faceCapture != null)
                    {
                        var faceAttachment = MapFaceAttachments(faceCapture, ce.ClockEventId, ce.LocalId, captureAction: ClockEventFaceAttachment.CaptureActionClockIn);
                        faceCaptureList.Add(faceAttachment);
                    }

                    // Starts a duration record for the new event. ClockOutEmployees later sets its
                    // End, and GetDailyDurationForEmployee sums the closed ones.
                    var record = new ClockEventRecord()
                    {
                        Id = Guid.NewGuid(),
                        LocalClockEventId = ce.LocalId,
                        Start = utcStamp,
                        BreaksDuration = ce.BreaksDuration,
                        EmployeeId = ce.EmployeeId
                    };
                    recordList.Add(record);
                }

                if (!faceCaptureList.IsNullOrEmpty())
                {
                    _clockEventFaceAttachmentDataAccess.InsertAll(faceCaptureList);
                }

                if (!recordList.IsNullOrEmpty())
                {
                    _clockEventRecordDataAccess.InsertAll(recordList);
                }

                await ReloadAsync(ContextEventType.ClockIn);
                _reportingService.ClockedIn(eventType);
            });
        }

        /// <summary>
        /// Starts a new break on every given event at one stamp. Any states already on break have
        /// their open breaks closed at that same stamp first. The method then saves, reloads with
        /// BreakStarted and posts both the started and the ended breaks.
        /// </summary>
        private async Task StartEmployeeBreaks(DateTime utcStamp, IEnumerable<ClockEventEmployeeState> stateList)
        {
            VerifyUtcKind(utcStamp);
            if (stateList.IsNullOrEmpty())
            {
                await Task.Run(async () => await ReloadAsync(ContextEventType.NoOp));
                return;
            }
            await Task.Run(async () =>
            {
                var ceStateList = stateList.OfType<OnBreakState>();
                var startedBreaks = new List<ClockEventBreak>();
                var endedBreaks = EndEmployeeBreaks(utcStamp, ceStateList);

                // This list includes the on-break states too, so they receive a new break right
                // after their old one is closed.
                var clockEventList = stateList.Select(b => b.ClockEvent).ToList();
                if (!clockEventList.IsNullOrEmpty())
                {
                    foreach (var ce in clockEventList)
                    {
                        var brk = new ClockEventBreak()
                        {
                            ClockEventId = ce.ClockEventId,
                            LocalClockEventId = ce.LocalId,
                            Start = utcStamp,
                            IsSynced = false,
                        };
                        if (ce.Breaks == null)
                        {
                            ce.Breaks = new List<ClockEventBreak>() { brk };
                        }
                        else
                        {
                            ce.Breaks.Add(brk);
                        }
                        startedBreaks.Add(brk);
                    }
                    _clockEventDataAccess.UpdateAll(clockEventList);
                }
                await ReloadAsync(ContextEventType.BreakStarted);

                var messageModel = new BreaksChangedMessage(this, startedBreaks, endedBreaks);
                _messageDispatch.Post(messageModel);
                _reportingService.BreakStarted();
            });
        }


        /// <summary>
        /// Sets End on every open break of the given events, saves only the events that had one,
        /// and returns the breaks it closed. It does not reload; callers do that afterwards.
        /// </summary>
        private IEnumerable<ClockEventBreak> EndEmployeeBreaks(DateTime utcStamp, IEnumerable<OnBreakState> stateList)
        {
            VerifyUtcKind(utcStamp);
            if (stateList.IsNullOrEmpty())
            {
                return Enumerable.Empty<ClockEventBreak>();
            }
            // Events without an open break are dropped here, so they are not saved again.
            var clockEventList = stateList.Select(b => b.ClockEvent).Where(b => b.HasBreaks && b.Breaks.Any(x => !x.End.HasValue)).ToList();

            var changedBreakList = new List<ClockEventBreak>();
            if (!clockEventList.IsNullOrEmpty())
            {
                foreach (var ce in clockEventList)
                {
                    if(!ce.Breaks.IsNullOrEmpty())
                    {
                        foreach (var b in ce.Breaks)
                        {
                            if (!b.End.HasValue)
                            {
                                b.End = utcStamp;
                                b.IsSynced = false;
                                changedBreakList.Add(b);
                            }
                        }
                    }
                }
                _clockEventDataAccess.UpdateAll(clockEventList);
            }
            return changedBreakList;
        }

        /// <summary>
        /// Closes the given events and any open breaks on them at one stamp, and records the device
        /// time zone at that moment. It also closes each event's duration record. It writes to the
        /// store but does not reload, so callers must reload afterwards.
        /// </summary>
        private void ClockOutEmployees(DateTime utcStamp, IEnumerable<ClockEventEmployeeState> stateList, FaceCapture faceCapture)
        {
            VerifyUtcKind(utcStamp);
            if (stateList.IsNullOrEmpty())
            {
                return;
            }
            var clockEventIdHashSet = stateList.Select(b => b.ClockEvent.LocalId).EmptyIfNull().ToHashSet();
            // Every record is fetched and filtered in memory. ToDictionary throws if two records
            // share a LocalClockEventId.
            var recordsMap = _clockEventRecordDataAccess.Get().Where(b => clockEventIdHashSet.Contains(b.LocalClockEventId)).ToDictionary(b => b.LocalClockEventId);

            var faceAttachmentList = new List<ClockEventFaceAttachment>();
            var recordList = new List<ClockEventRecord>();
            var clockEventList = new List<ClockEvent>();

            TimeZoneInfo.ClearCachedData();
            var timeZoneId = TimeZoneInfo.Local.Id;
            var tzOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);

            foreach (var cees in stateList)
            {
                var ce = cees.ClockEvent;
                // Breaks are closed before End is set on the event, so the BreaksDuration copied
                // to the record below includes them.
                if (!ce.Breaks.IsNullOrEmpty())
                {
                    foreach (var brk in ce.Breaks)
                    {
                        if (!brk.End.HasValue)
                        {
                            brk.End = utcStamp;
                            brk.IsSynced = false;
                        }
                    }
                }

                ce.End = utcStamp;
                ce.IsSynced = false;
                ce.EndPositionPending = true;
                ce.EndTimeZoneId = timeZoneId;
                ce.EndTimeZoneOffset = tzOffset;

                if (faceCapture != null)
                {
                    var faceAttachment = MapFaceAttachments(faceCapture, ce.ClockEventId, ce.LocalId, captureAction: ClockEventFaceAttachment.CaptureActionClockOut);
                    faceAttachmentList.Add(faceAttachment);
                }
                clockEventList.Add(ce);


                // A record is closed only if it belongs to the same employee as the event. An
                // event without a matching record is still closed.
                if (recordsMap.TryGetValue(ce.LocalId, out var record) && record.EmployeeId == ce.EmployeeId)
                {
                    record.End = utcStamp;
                    record.BreaksDuration = ce.BreaksDuration;
                    recordList.Add(record);
                }

            }

            if (!faceAttachmentList.IsNullOrEmpty())
            {
                _clockEventFaceAttachmentDataAccess.InsertAll(faceAttachmentList);
            }

            if (!clockEventList.IsNullOrEmpty())
            {
                _clockEventDataAccess.UpdateAll(clockEventList);
            }

            if (!recordList.IsNullOrEmpty())
            {
                _clockEventRecordDataAccess.UpdateAll(recordList);
            }
        }

        /// <summary>
        /// Runs lazily with one state per employee, in list order. Only the first open event of an
        /// employee is used; an employee with none gets a null event, and EmployeeState.From builds
        /// the state from that.
        /// </summary>
        private IEnumerable<EmployeeState> GenerateStates(IDictionary<int, List<ClockEvent>> clocksInProgress, IEnumerable<Employee> employeeList)
        {
            foreach (var emp in employeeList)
            {
                var currentClock = default(ClockEvent);
                if (clocksInProgress.TryGetValue(emp.EmployeeId, out var clockList))
                {
                    currentClock = clockList.FirstOrDefault();
                }
                var empApp = new EmployeeAppModel(emp);
                yield return EmployeeState.From(currentClock, empApp);
            }
        }

        /// <summary>
        /// Returns the device's stored clock identifier. A new GUID is created and saved if the key
        /// is missing or blank, so the value stays the same across restarts.
        /// </summary>
        private string GetIdentifyer()
        {
            var id = _keyValueStore.GetString("timeclock:id", null);
            if (string.IsNullOrWhiteSpace(id))
            {
                id = Guid.NewGuid().ToString();
                _keyValueStore.Set("timeclock:id", id);
            }
            return id;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null state and ArgumentException when the store has
        /// no event with that LocalId.
        /// </summary>
        private ClockEvent GetClockEvent(ClockEventEmployeeState state)
        {
            if (state == null)
            {
                throw ArgumentNullError(nameof(state));
            }
            var ce = _clockEventDataAccess.Find(_ => _.LocalId == state.ClockEvent.LocalId);
            if (ce == null)
            {
                throw new ArgumentException($"Can not find local time with id {state.ClockEvent.LocalId}.");
            }
            return ce;
        }

        /// <summary>
        /// The select is lazy. The ids default to 0 because the caller maps attachments before the
        /// event exists.
        /// </summary>
        private IEnumerable<ClockEventAttachment> MapAttachments(IEnumerable<Attachment> attachmentList, int clockEventId = 0, int localClockEventId = 0)
        {
            if (attachmentList.IsNullOrEmpty())
            {
                return Enumerable.Empty<ClockEventAttachment>();
            }
            return attachmentList.Select(att => new ClockEventAttachment()
            {
                Attachment = att,
                AttachmentId = att.AttachmentId,
                ClockEventId = clockEventId,
                LocalClockEventId = localClockEventId
            });
        }

        /// <summary>
        /// Returns null for a null capture. New captures start in the not-processed state with the
        /// given server id, local id and capture action.
        /// </summary>
        private ClockEventFaceAttachment MapFaceAttachments(FaceCapture faceCapture, int serverId, int localId, byte captureAction)
        {
            if (faceCapture == null)
            {
                return null;
            }
            return new ClockEventFaceAttachment()
            {
                FileName = faceCapture.FileName,
                LocalCapturePath = faceCapture.LocalPath,
                LocalClockEventId = localId,
                ServerClockEventId = serverId,
                State = ClockEventFaceAttachment.StateNotProcessed,
                CaptureAction = captureAction // 0 = clockin, 1 = clock out
            };
        }

        private static ArgumentNullException ArgumentNullError(string name)
        {
            return new ArgumentNullException(name);
        }

        /// <summary>
        /// Rejects Local and Unspecified stamps. Every public path passes DateTime.UtcNow, whose
        /// Kind is Utc.
        /// </summary>
        private void VerifyUtcKind(DateTime utcStamp)
        {
            if (utcStamp.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException($"The utcStamp parameter must be of DateTimeKind.Utc. Instead, it was {utcStamp.Kind}.");
            }
        }

        /// <summary>
        /// Employee id the cache was last loaded for, or -1 when nothing has been loaded or the
        /// user is signed out.
        /// </summary>
        private int _employeeId = -1;
        private List<Employee> _employeeList = new List<Employee>();
        /// <summary>
        /// Ids from _employeeList, used as the query filter for open clock events.
        /// </summary>
        private HashSet<int> _employeeIdHashSet = new HashSet<int>();
    }
}
