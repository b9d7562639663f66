/*
 * Drives the time clock screen for the signed-in employee. It follows the time clock's context
 * events to track that employee's clock-event state, then renders the timer, daily total, job and
 * task details, notes prompt, comment count, attachment thumbnails and map location from that
 * state. Tap handlers start or end breaks, clock out after attestation, and add attachments
 * through the time clock and attachment services; moves to other screens go through the
 * TimeClockViewParams callbacks. _currentEmployeeState is shared by every handler and by two
 * interval timers, and is written only by OnEmployeeStateChanged. View subscriptions live until
 * OnViewCompleted, while the time clock and location subscriptions are dropped on disappear and
 * renewed on appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.FileResolution;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attachments;
using VelraNia.Mobile.Services.Attachments.AttachmentExceptions;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI.Extensions;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.TimeTracking.Notes;
using System.Reactive.Linq;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Interfaces;

namespace VelraNia.Mobile.UI.TimeTracking.TimeClock
{
    public class TimeClockViewDriver : ViewDriver<ITimeClockView>
    {
        private readonly TimeClockViewParams _timeClockViewParams;
        private readonly ITimeClock _timeClock;
        private readonly Func<VelraNia.Mobile.Domain.Authentication.User> _getUser;
        private readonly IAttachmentServiceV2 _attachmentService;
        private readonly ICommentService _commentService;
        private readonly IReportingService _reportingService;
        private readonly IAttachmentsHelper _attachmentsHelper;

        private readonly INetworkStatus _networkStatus;
        private readonly ILocationService _locationService;
        private readonly IAttestationHelper _attestationHelper;

        private IDisposable _onPlayPauseTapped;
        private IDisposable _onSwitchTapped;
        private IDisposable _onClockOutTapped;
        private IDisposable _onJobCardTapped;
        private IDisposable _onNotesTapped;
        private IDisposable _onEditNotesTapped;
        private IDisposable _onAddAttachmentTapped;
        private IDisposable _onAttachmentViewTapped;
        private IDisposable _takePictureTapped;
        private IDisposable _addFilesTapped;
        private IDisposable _openGalleryTapped;
        private IDisposable _onAttachmentAdded;
        private IDisposable _onMapReady;


        private IDisposable _timeClockSub;
        private IDisposable _timerTotalViewSubscription;
        private IDisposable _timerViewSubscription;
        private IDisposable _locationServiceSub;
        private IDisposable _permissionStatusResult;
        private IDisposable _onHelpTextPressed;
        private IDisposable _onTimelineBtnTapped;

        /// <summary>
        /// Last state taken from a context event for this employee. It is null until the first
        /// event arrives, and it stays on the clock-event state until a ClockedOutState replaces
        /// it.
        /// </summary>
        private EmployeeState _currentEmployeeState;
        /// <summary>
        /// Maximum number of thumbnails shown inline; a longer list also gets a "view all" text
        /// with the full count.
        /// </summary>
        private const int AttachmentsToDisplay = 4;

        private const string DefaultJobColor = "#1F76D1";

        /// <summary>
        /// Period, in seconds, of the elapsed-time refresh. The daily total refreshes separately
        /// every 15 seconds.
        /// </summary>
        private const double TimerSeconds = 1;
        
        /// <summary>
        /// Cached result of GetDailyDurationForEmployee, reused by each SetDailyTotal call. It is
        /// cleared on clock in, clock out and when the timers stop, so the next call queries the
        /// time clock again.
        /// </summary>
        private TimeSpan? _dailyDuration = null;

        //New Map Settings
        private bool _mapReady = false;


        public TimeClockViewDriver(TimeClockViewParams timeClockViewParams, ITimeClockView view, ITimeClock timeClock,
            System.Func<VelraNia.Mobile.Domain.Authentication.User> getUser,
            IAttachmentServiceV2 attachmentService,
            IReportingService reportingService,
            IAttachmentsHelper attachmentsHelper,
            INetworkStatus networkStatus, ILocationService locationService, IAttestationHelper attestationHelper, ICommentService commentService)
        {
            _timeClockViewParams = timeClockViewParams;
            _timeClock = timeClock;
            _getUser = getUser;
            _attachmentService = attachmentService;
            _reportingService = reportingService;
            _attachmentsHelper = attachmentsHelper;
            _networkStatus = networkStatus;
            _locationService = locationService;
            _attestationHelper = attestationHelper;
            _commentService = commentService;

            SetView(view);
        }

        protected override void OnViewAppeared(ITimeClockView view)
        {
            // Each subscription is disposed before being recreated, so repeated appearances never
            // stack handlers.
            _onTimelineBtnTapped?.Dispose();
            _onTimelineBtnTapped = view.OnTimelineBtnTapped.Subscribe(OnTimelineBtnTapped);

            _onPlayPauseTapped?.Dispose();
            _onPlayPauseTapped = view.OnPlayPauseTapped.Subscribe(async (_) => await OnPlayPauseTapped());

            _onSwitchTapped?.Dispose();
            _onSwitchTapped = view.OnSwitchTapped.Subscribe(OnSwitchTapped);

            _onClockOutTapped?.Dispose();
            _onClockOutTapped = view.OnClockOutTapped.Subscribe(async (_) => await OnClockOutTapped());

            _onJobCardTapped?.Dispose();
            _onJobCardTapped = view.OnJobCardTapped.Subscribe(OnJobCardTapped);

            _onNotesTapped?.Dispose();
            _onNotesTapped = view.OnNotesTapped.Subscribe(OnNotesTapped);

            _onEditNotesTapped?.Dispose();
            _onEditNotesTapped = view.OnEditNotesTapped.Subscribe(OnEditNotesTapped);

            _onAttachmentViewTapped?.Dispose();
            _onAttachmentViewTapped = view.OnAttachmentViewTapped.Subscribe(OnAttachmentViewTapped);

            _onHelpTextPressed?.Dispose();
            _onHelpTextPressed = view.OnHelpTextTapped.Subscribe(OnHelpTextPressed);

            _onMapReady?.Dispose();
            _onMapReady = view.OnMapReady.Subscribe(async (isReady) =>
            {
                if (isReady)
                {
                    // Until the map reports ready, every other path skips map updates. Once it is
                    // ready, the current location is drawn here.
                    _mapReady = true;
                    await SetLocationOnMap();
                }
            });

            _onAttachmentAdded?.Dispose();
            _onAttachmentAdded = view.OnAttachmentAdded.Subscribe(async (items) => await OnAttachmentAdded(items));

            _timeClockSub?.Dispose();
            _timeClock.ResetContextEventState();
            // Subscribed after ResetContextEventState is called. Each event goes through
            // OnEmployeeStateChanged, which is the only place the employee state changes.
            _timeClockSub = _timeClock.ContextEvent.Subscribe(async (evt) => await OnEmployeeStateChanged(evt));

            _locationServiceSub?.Dispose();
            _locationServiceSub = _locationService.Enabled.Subscribe(OnLocationStatusChanged);

            // An upload that began earlier may still be running when the view comes back, so its
            // loading dialog is shown again.
            if (_attachmentService.UploadInProgress)
            {
                View?.ShowLoadingDialog(LocalizedStrings.LoadingAttachments);
            }

            // Starts the timers here only when a clock-event state is already known, as on a later
            // appearance. On a first appearance the state is null and the timers start from
            // OnEmployeeStateChanged.
            StartTimerSubscription();
        }

        /// <summary>
        /// Starts a 1-second timer-text refresh and a 15-second daily-total refresh. The null
        /// checks make repeated calls harmless, so every state event can call this. Interval ticks
        /// arrive on Rx's default scheduler, and each tick re-checks the state, because the state
        /// can become clocked out before the timers are disposed.
        /// </summary>
        private void StartTimerSubscription()
        {
            if (_currentEmployeeState is ClockEventEmployeeState)
            {
                if (_timerViewSubscription == null)
                {
                    _timerViewSubscription = Observable
                        .Interval(TimeSpan.FromSeconds(TimerSeconds))
                        .Subscribe((_) =>
                        {
                            if (_currentEmployeeState is ClockEventEmployeeState cees)
                            {
                                View?.SetTimerText(GetTimerText(cees));
                            }
                        });
                }
                

                if (_timerTotalViewSubscription == null)
                {
                    _timerTotalViewSubscription =
                        Observable.Interval(TimeSpan.FromSeconds(15))
                            .Subscribe((_) =>
                            {
                                if (_currentEmployeeState is ClockEventEmployeeState cees)
                                {
                                    SetDailyTotal(cees);
                                }
                            });
                }
            }
        }

        /// <summary>
        /// Also clears the cached daily duration, so a later clock-in starts from a fresh query.
        /// </summary>
        private void StopTimerSubscription()
        {
            _timerViewSubscription?.Dispose();
            _timerViewSubscription = null;

            _timerTotalViewSubscription?.Dispose();
            _timerTotalViewSubscription = null;

            _dailyDuration = null;
        }
        
        /// <summary>
        /// Permission and attachment-source subscriptions are made when the view is ready rather
        /// than on every appearance.
        /// </summary>
        protected override void OnViewReady(ITimeClockView view)
        {
            _permissionStatusResult?.Dispose();
            _permissionStatusResult = view.PermissionStatusResult.Subscribe(OnPermissionStatusResult);

            _onAddAttachmentTapped?.Dispose();
            _onAddAttachmentTapped = view.OnAddAttachmentTapped.Subscribe(OnAddAttachmentTapped);

            _takePictureTapped?.Dispose();
            _takePictureTapped = view.TakePictureTapped.Subscribe(async (sender) => await TakePictureTapped());

            _addFilesTapped?.Dispose();
            _addFilesTapped = view.AddFilesTapped.Subscribe(AddFilesTapped);

            _openGalleryTapped?.Dispose();
            _openGalleryTapped = view.OpenGalleryTapped.Subscribe(async (sender) => await OpenGalleryTapped());
        }

        

        /// <summary>
        /// Only the time clock and location subscriptions end here; the interval timers keep
        /// running until OnViewCompleted.
        /// </summary>
        protected override void OnViewDisappeared(ITimeClockView view)
        {
            _timeClockSub?.Dispose();
            _timeClockSub = null;
            
            _locationServiceSub?.Dispose();
            _locationServiceSub = null;
        }

        protected override void OnViewCompleted()
        {
            _onPlayPauseTapped?.Dispose();
            _onPlayPauseTapped = null;

            _onSwitchTapped?.Dispose();
            _onSwitchTapped = null;

            _onClockOutTapped?.Dispose();
            _onClockOutTapped = null;

            _onJobCardTapped?.Dispose();
            _onJobCardTapped = null;

            _onMapReady?.Dispose();
            _onMapReady = null;

            _onNotesTapped?.Dispose();
            _onNotesTapped = null;

            _onEditNotesTapped?.Dispose();
            _onEditNotesTapped = null;

            _onAddAttachmentTapped?.Dispose();
            _onAddAttachmentTapped = null;

            _onAttachmentViewTapped?.Dispose();
            _onAttachmentViewTapped = null;

            _takePictureTapped?.Dispose();
            _takePictureTapped = null;

            _addFilesTapped?.Dispose();
            _addFilesTapped = null;

            _openGalleryTapped?.Dispose();
            _openGalleryTapped = null;

            _permissionStatusResult?.Dispose();
            _permissionStatusResult = null;

            _onAttachmentAdded?.Dispose();
            _onAttachmentAdded = null;
            
            _timerTotalViewSubscription?.Dispose();
            _timerTotalViewSubscription = null;

            _timerViewSubscription?.Dispose();
            _timerViewSubscription = null;

            _onHelpTextPressed?.Dispose();
            _onHelpTextPressed = null;

            _onTimelineBtnTapped?.Dispose();
            _onTimelineBtnTapped = null;
        }
        
        private void OnHelpTextPressed(object sender)
        {
            _timeClockViewParams.ProceedToHelpView.Invoke();
        }

        /// <summary>
        /// The map is shown only when location is both enabled and permitted.
        /// </summary>
        private void OnLocationStatusChanged(bool isEnabled)
        {
            View?.ShowMap(isEnabled && _locationService.Permitted);
        }

        /// <summary>
        /// Ignores events when the current user is not an AuthenticatedUser. Otherwise it reads
        /// this employee's entry from the event context. For a clocked-in or on-break state, it
        /// stores the state, makes sure the timers run, sets play/pause and status, then refreshes
        /// as much of the view as the event type calls for.
        /// </summary>
        private async Task OnEmployeeStateChanged(ContextEventPackage evt)
        {
            if (!(_getUser.Invoke() is AuthenticatedUser u))
            {
                return;
            }
            
            var state = evt.Context[u.EmployeeId];
            if (state is ClockEventEmployeeState cees)
            {
                _currentEmployeeState = state;

                StartTimerSubscription();
                
                switch (cees)
                {
                    case ClockedInState _:
            
                        SetClockEventEmployeeState(true);
                        break;
                    case OnBreakState _:
                        SetClockEventEmployeeState(false);
                        break;
                }
                
                switch (evt.EventType)
                {
                    // Clock in and clock out clear the cached daily duration first, so the total
                    // includes the shift that just began or ended.
                    case ContextEventType.ClockOut: //Clock Out
                    case ContextEventType.ClockIn:
                        _dailyDuration = null;
                        await SetInitialClockState(cees);
                        break;
                    case ContextEventType.InitialLoad:
                    case ContextEventType.ClockedInChange:
                    case ContextEventType.OnBreakChange:
                    case ContextEventType.ClockedOutChange:
                        await SetInitialClockState(cees);
                        break;
                    // A synced task location only moves the map pin, and only once the map is
                    // ready.
                    case ContextEventType.TaskLocationSynced:
                    {
                        if(_mapReady)
                            await SetLocationOnMap();
                        break;
                    }
                    case ContextEventType
                        .TimeAdjusted:
                    case ContextEventType.TimeChange:
                        // Time edits affect only the durations, so the details, attachments and
                        // map are not redrawn.
                        View?.SetTimerText(GetTimerText(cees));
                        SetDailyTotal(cees);
                        break;
                }
            }
            else if (state is ClockedOutState && _currentEmployeeState is ClockEventEmployeeState)
            {
                _currentEmployeeState = state;
                StopTimerSubscription();
            }
        }
        
        /// <summary>
        /// Full refresh of everything derived from the state: timer, daily total, job details,
        /// attachments, and the map when it is ready.
        /// </summary>
        private async Task SetInitialClockState(ClockEventEmployeeState employeeState)
        {
            View?.SetTimerText(GetTimerText(employeeState));
            SetDailyTotal(employeeState);

            SetDefaultViews(employeeState);

            SetupAttachments(employeeState);
                    
            if(_mapReady)
                await SetLocationOnMap();
        }

        private void OnTimelineBtnTapped(object obj)
        {
            _timeClockViewParams.TimelineBtnTapped.Invoke();
        }

        private void SetDefaultViews(ClockEventEmployeeState cees)
        {
            // An empty note shows the add-note prompt, and an existing note shows the edit label.
            if (string.IsNullOrEmpty(cees.ClockEvent.Notes))
            {
                View?.SetNotes(cees.ClockEvent.Notes, LocalizedStrings.AddATimesheetNoteForThisShift);
            }
            else
                View?.SetNotes(cees.ClockEvent.Notes, LocalizedStrings.EditNote);

            if (cees.ClockEvent.Job != null)
            {
                // Comment text buckets: 0 invites a comment, 1 and 2 have their own strings, 3 to
                // 99 show the number, and anything higher shows "99+", so 150 comments read as
                // "99+".
                var numberOfComments = _commentService.GetCommentsCount(CommentAssociationType.Job,  cees.ClockEvent.Job.JobId, null);
                
                string commentsText;
                if (numberOfComments == 0)
                    commentsText = LocalizedStrings.LeaveACommentForThisJob;
                else if (numberOfComments == 1)
                    commentsText = LocalizedStrings.View1Comment;
                else if (numberOfComments == 2)
                    commentsText = LocalizedStrings.View2Comments;
                else if(numberOfComments > 2 && numberOfComments <= 99)
                    commentsText = string.Format(LocalizedStrings.ViewAllIntComments, numberOfComments);
                else
                    commentsText = string.Format(LocalizedStrings.ViewAllIntComments, "99+");
                
                View?.SetReadCommentsText(commentsText);
            }

            View?.SetJobName(cees.ClockEvent.JobNameRealTime.Trim());
            var jobColor = cees.ClockEvent.Job?.Color;
            // Jobs without a color, or with no job at all, use the default blue.
            View?.SetJobColor(String.IsNullOrEmpty(jobColor) ? DefaultJobColor : jobColor);

            View?.SetTaskName(string.IsNullOrEmpty(cees.ClockEvent?.TaskNameRealTime)
                ? string.Empty
                : cees.ClockEvent.TaskNameRealTime.Trim());
            View?.SetJobNumber(string.IsNullOrEmpty(cees.ClockEvent.JobNumberRealTime)
                ? string.Empty
                : cees.ClockEvent.JobNumberRealTime.Trim());
        }

        private void SetClockEventEmployeeState(bool isClockedIn)
        {
            View?.TogglePlayPause(isClockedIn);
            View?.SetStatusText(isClockedIn ? LocalizedStrings.OnTheClock : LocalizedStrings.OnBreak);
        }

        private void SetupAttachments(ClockEventEmployeeState cees)
        {
            // Example: with 6 attachments, the first 4 are shown along with a "view all 6" text;
            // with 4 or fewer, the text is set empty.
            var attachments = _attachmentsHelper.GetOrderedClockEventAttachments(cees.ClockEvent.LocalId);

            View?.LoadAttachments(attachments.Take(AttachmentsToDisplay));

            var attachmentsCount = attachments.Count();
            if (attachmentsCount > AttachmentsToDisplay)
            {
                View?.SetViewAttachmentsText(string.Format(LocalizedStrings.ViewAllIntAttachments, attachmentsCount));
            }
            else
            {
                View?.SetViewAttachmentsText(string.Empty);
            }
        }

        /// <summary>
        /// Elapsed time since the state's Start, measured against UtcNow, so Start must be in UTC.
        /// When clocked in, the clock event's breaks are subtracted: start 09:00, now 11:30 and 20
        /// minutes of breaks show 2:10.
        /// </summary>
        private string GetTimerText(ClockEventEmployeeState employeeState)
        {
            var currenttTime = TimeSpan.FromTicks(DateTime.UtcNow.Ticks);
            var startTime = TimeSpan.FromTicks(employeeState.Start.Ticks);
            var ellapsedTime = currenttTime - startTime;

            if (employeeState is ClockedInState)
            {
                ellapsedTime -= employeeState.ClockEvent.BreaksDuration;
            }

            return ellapsedTime.ElapsedTime();
        }

        /// <summary>
        /// Does nothing without an employee id. Adds the cached earlier daily duration to the
        /// current shift's time. Clocked in, that is the running duration plus the prior total; on
        /// break, it is now minus the clock event's Start and BreaksDuration, minus the running
        /// duration, plus the prior total.
        /// </summary>
        private void SetDailyTotal(ClockEventEmployeeState clockEventEmployeeState)
        {
            if (clockEventEmployeeState?.Employee?.EmployeeId == null)
            {
                return;
            }

            var dailyTotal = TimeSpan.Zero;
            var runningDuration = clockEventEmployeeState.GetRunningDuration();
            var employeeId = clockEventEmployeeState.Employee.EmployeeId;
            var dailyDurationForEmployee = _dailyDuration ?? _timeClock.GetDailyDurationForEmployee(employeeId, clockEventEmployeeState);

            // The first call fills the cache, so later ticks avoid querying the time clock until
            // the cache is cleared.
            if (!_dailyDuration.HasValue)
                _dailyDuration = dailyDurationForEmployee;

            switch (clockEventEmployeeState)
            {
                case ClockedInState _:
                    dailyTotal = runningDuration + dailyDurationForEmployee;
                    break;
                case OnBreakState _:
                    dailyTotal = DateTime.UtcNow - (clockEventEmployeeState.ClockEvent.Start + clockEventEmployeeState.ClockEvent.BreaksDuration) - runningDuration + dailyDurationForEmployee;
                    break;
            }

            // Under one minute no text is set, so any previous text stays. Example: 1h25m uses the
            // hour-and-minute format with 1 and 25, while 45m uses the minute format with 45.
            if (dailyTotal.TotalMinutes >= 1)
            {
                string dailyTotalText;
                if (dailyTotal.TotalHours >= 1)
                {
                    dailyTotalText = string.Format(LocalizedStrings.TodaysTotalHourMinute, dailyTotal.Hours, dailyTotal.Minutes);
                }
                else
                {
                    dailyTotalText = string.Format(LocalizedStrings.TodaysTotalMinute, dailyTotal.Minutes);
                }

                View?.SetDailyTotalText(dailyTotalText);
            }
        }

        /// <summary>
        /// Play/pause toggles the break: clocked in starts a break, on break ends it, and any other
        /// state is ignored.
        /// </summary>
        private async Task OnPlayPauseTapped()
        {
            if (_currentEmployeeState is ClockedInState clockedInState)
            {
                await _timeClock.StartBreak(clockedInState);
            }
            else if (_currentEmployeeState is OnBreakState onBreakState)
            {
                await _timeClock.EndBreak(onBreakState);
            }
        }

        private void OnSwitchTapped(object sender)
        {
            _timeClockViewParams.ProceedToJobPicker.Invoke();
        }

        /// <summary>
        /// Clock-out happens only when the attestation helper returns true. The navigation callback
        /// runs after the time clock finishes clocking out.
        /// </summary>
        private async Task OnClockOutTapped()
        {
            switch (_currentEmployeeState)
            {
                case ClockEventEmployeeState cees:
                    var shouldClock = await _attestationHelper.GetResponsesForClockOut(cees.ClockEvent);
                    if (shouldClock)
                    {
                        await _timeClock.ClockOut(cees, null);
                        _timeClockViewParams.ClockOutTapped.Invoke();
                    }
                    break;
            }
        }

        private void OnJobCardTapped(object sender)
        {
            _timeClockViewParams.ProceedToJobDetails.Invoke();
        }

        /// <summary>
        /// Both note handlers open the notes view with the current shift's note and differ only in
        /// EditMode.
        /// </summary>
        private void OnNotesTapped(object sender)
        {
            var notes = (_currentEmployeeState as ClockEventEmployeeState).ClockEvent.Notes;
            var notesParam = new NotesParams { IsReadOnly = false, Notes = notes, EditMode = false};
            View.OpenNotesView(notesParam);
        }

        private void OnEditNotesTapped(object sender)
        {
            var notes = (_currentEmployeeState as ClockEventEmployeeState).ClockEvent.Notes;
            var notesParam = new NotesParams { IsReadOnly = false, Notes = notes, EditMode = true};
            View.OpenNotesView(notesParam);
        }

        /// <summary>
        /// A network connection is checked first. The permission check then reports back through
        /// PermissionStatusResult, which is handled by OnPermissionStatusResult.
        /// </summary>
        private void OnAddAttachmentTapped(object sender)
        {
            if (!_networkStatus.GetInternetReachability())
            {
                View.OnErrorWithHeader(LocalizedStrings.NoNetwork,
                    LocalizedStrings.ANetworkConnectionIsRequiredToUploadAttachments);
                return;
            }

            View.CheckPermissions();
        }

        private void OnAttachmentViewTapped(object sender)
        {
            var cees = _currentEmployeeState as ClockEventEmployeeState;
            View.OpenAttachmentIndex(cees.ClockEvent.LocalId);
        }

        private void OnPermissionStatusResult(bool permissionIsGranted)
        {
            if (permissionIsGranted)
            {
                View.OpenDialogToChooseAttachmentOption();
            }
            else
            {
                View.AskPermissionsRequired();
            }
        }

        /// <summary>
        /// Location priority: the newest recorded location with its local time, then the start
        /// position if both coordinates are non-zero, then the device's present location without a
        /// time label, shown only when its coordinates are valid.
        /// </summary>
        private async Task SetLocationOnMap()
        {
            if (!(_currentEmployeeState is ClockEventEmployeeState cees) || cees.ClockEvent == null)
                return;

            var clockEvent = cees.ClockEvent;

            if (clockEvent.HasLocations)
            {
                var lastLocation = clockEvent.Locations.OrderByDescending(x => x.TimeStamp).FirstOrDefault();
                var localLocTime = lastLocation.TimeStamp.DateTime.ToLocalTime().GetShortTimeString();

                View?.SetLocationOnMap(lastLocation.Latitude, lastLocation.Longitude, localLocTime);
            }
            else if (clockEvent.StartPosition != null && (clockEvent.StartPosition.Latitude != 0 && clockEvent.StartPosition.Longitude != 0))
            {
                View?.SetLocationOnMap(clockEvent.StartPosition.Latitude, clockEvent.StartPosition.Longitude, clockEvent.Start.ToLocalTime().GetShortTimeString());
            }
            else
            {
                var presentLocation = await _locationService.GetPresentLocation(5);
                
                if (presentLocation.HasValidCoordinates)
                {
                    View?.SetLocationOnMap(presentLocation.Latitude, presentLocation.Longitude, null);
                }
            }
        }

        private Task TakePictureTapped()
        {
            return View.TakePicture();
        }

        private void AddFilesTapped(object sender)
        {
            View.AddFiles();
        }

        private Task OpenGalleryTapped()
        {
            return View.OpenGallery();
        }

        /// <summary>
        /// Shows a loading dialog while files become attachment models, binds them to the current
        /// clock event and redraws the thumbnails. If no clock-event state is current, the models
        /// are created but not bound.
        /// </summary>
        private async Task OnAttachmentAdded(IEnumerable<FileSelectionResult> fileSelectionResults)
        {
            View.ShowLoadingDialog(LocalizedStrings.LoadingAttachments);
            try
            {
                var attachmentModels = await _attachmentService.CreateAttachments(fileSelectionResults);

                if (attachmentModels.IsNullOrEmpty())
                {
                    View?.OnError(LocalizedStrings.SorryButAnErrorHasOccurred);
                    // The dialog must be hidden here because the return skips the hide at the end
                    // of the method.
                    View?.HideLoadingDialog();
                    return;
                }

                var employeeState = _currentEmployeeState;

                if (employeeState is ClockEventEmployeeState cees)
                {
                    await _timeClock.BindAttachments(cees, attachmentModels);
                    SetupAttachments(cees);
                }
            }
            catch (FileSizeExceededException e)
            {
                View?.OnError(e.Message);
            }
            catch (Exception ex)
            {
                View?.OnError(LocalizedStrings.SorryButAnErrorHasOccurred);
                _reportingService.HandledException(ex);
            }

            View?.HideLoadingDialog();
        }
    }
}
