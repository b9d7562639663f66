/*
 * Drives a crew clock screen that lists a manager's employees grouped under their newest crew
 * histories plus an everyone group, tracks which rows are selected, and starts clock-in, switch,
 * clock-out and break flows for that selection. On appearance it builds one subject record per
 * managed employee from the time clock's current context. It wraps those same subjects as
 * observables for the view and flattens header rows and member rows into one list handed to the
 * view. Time clock context events, push notifications and the sync button all update or rebuild
 * this shared state, and context updates and syncs are serialized through a one-slot semaphore.
 * Clock actions store the chosen action in a field and pass through job and task pickers or
 * chained alerts. Each flow ends on a confirm view or a break call to the time clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using VelraNia.Locale;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models.Common;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.TimeTracking.States;
using VelraNia.Mobile.UI.Helpers;
using VelraNia.Mobile.UI.Pickers;
using VelraNia.Mobile.UI.TimeTracking.JobPicker;
using VelraNia.Mobile.UI.TimeTracking.Models;
using VelraNia.Mobile.UI.TimeTracking.TaskPicker;
using VelraNia.Mobile.Extensions;

namespace VelraNia.Mobile.UI.CrewClock
{
    /// <summary>
    /// Holds all crew and selection state in memory; subscriptions are recreated on each appearance
    /// and dropped when the view completes.
    /// </summary>
    public class CrewClockIndexViewDriver : ViewDriver<ICrewClockIndexView>
    {
        /// <summary>
        /// Number of newest crew histories shown as groups; older ones are deleted in
        /// AssembleListGroup. With 5 stored histories, the 3 newest are shown and the 2 oldest are
        /// deleted.
        /// </summary>
        const int HistoryFetchCount = 3;
        /// <summary>
        /// Subscriptions to view and service streams. Each is disposed before it is reassigned and
        /// is cleared in OnViewCompleted, so repeated appearances never stack duplicate handlers.
        /// </summary>
        IDisposable _empTapped;
        IDisposable _sectionTap;
        IDisposable _clockActionTap;
        IDisposable _timeClockSub;
        IDisposable _searchTextSub;
        IDisposable _syncActionTpd;
        IDisposable _pushObjectEventObs;

        /// <summary>
        /// Throttle window for search text. The constructor sets it to TimeSpan.Zero, so Throttle
        /// waits for no quiet period before passing text on.
        /// </summary>
        readonly TimeSpan _searchTextBuffer;

        /// <summary>
        /// One-slot lock that serializes context updates in OnClockEventContextChanged with the
        /// sync flow in OnSyncActionTapAsync, so the two never rewrite crew state at the same time.
        /// </summary>
        readonly SemaphoreSlim _semaphore;

        /// <summary>
        /// Action picked from the action sheet. Each tapped handler sets it, and
        /// DisplayCrewConfirmPage reads it later, after the pickers or alerts complete.
        /// </summary>
        ClockAction _currentClockAction;

        /// <summary>
        /// One record per managed employee, holding mutable selection and clock flags. It is the
        /// source for every selection query and the search filter, and stays null until
        /// CreateCrewMemberList first runs.
        /// </summary>
        IList<CrewMemberSubjects> CrewMemberSubjectsList;
        /// <summary>
        /// Observable records wrapping the same subject instances held in CrewMemberSubjectsList. A
        /// member row repeated under several headers shares one subject, so a value pushed into it
        /// reaches every copy.
        /// </summary>
        List<CrewMemberObservables> CrewMemObservablesList;

        /// <summary>
        /// Header rows for each shown crew history plus the trailing everyone header; both lists
        /// are rebuilt on every AssembleListGroup call.
        /// </summary>
        List<CrewHeaderObservable> CrewHeaderObsList = new List<CrewHeaderObservable>();
        List<CrewHeaderSubjects> CrewHeaderSubsList = new List<CrewHeaderSubjects>();
        List<object> _crewMembers;
        /// <summary>
        /// Setter only: stores the flattened header and member rows and hands the same list to the
        /// view.
        /// </summary>
        List<object> CrewMembers
        {
            set
            {
                if (_crewMembers == null)
                {
                    _crewMembers = new List<object>();
                }
                _crewMembers = value;
                View.SetCrewObservables(value);
            }
        }

        /// <summary>
        /// Last non-empty selection sent to the confirm view. It is kept when the current selection
        /// is empty, so the confirm view still receives the previous crew.
        /// </summary>
        int[] _selectedEmpArray;

        /// <summary>
        /// Forces CreateCrewMemberList to rebuild subjects on its next call. It is volatile because
        /// event handlers write it and code inside Task.Run reads it on another thread.
        /// </summary>
        volatile bool _reloadCrewList;

        /// <summary>
        /// Last search text. It is reapplied after push events and syncs rebuild the list, so the
        /// filter survives the reload.
        /// </summary>
        string _lastSearchString = string.Empty;

        readonly ISynchronizer _synchronizer;
        readonly INetworkStatus _networkService;
        readonly IReportingService _reportingService;
        readonly ITimeClock _timeClock;
        readonly IEmployeeService _employeeService;
        readonly IPickerHelper _pickerHelper;
        readonly IPushObjectEventNotification _pushObjectEventNotification;
        
        
        public CrewClockIndexViewDriver(ICrewClockIndexView view, ISynchronizer sync, INetworkStatus network, IReportingService reporting, ITimeClock timeClock, IEmployeeService employeeService, IPickerHelper pickerHelper, IPushObjectEventNotification pushObjectEventNotification)
        {
            _synchronizer = sync;
            _networkService = network;
            _reportingService = reporting;
            _timeClock = timeClock;
            _employeeService = employeeService;
            _pickerHelper = pickerHelper;
            _pushObjectEventNotification = pushObjectEventNotification;
            _searchTextBuffer = TimeSpan.Zero;
            _semaphore = new SemaphoreSlim(1, 1);

            
            SetView(view);
        }



        /// <summary>
        /// Builds the list and the view subscriptions, then subscribes to push notifications. A
        /// break, clock or downtime push forces a rebuild, refreshes clock flags from the current
        /// context and reapplies the last search. Other push types are ignored.
        /// </summary>
        protected async override Task OnViewAppearedAsync(ICrewClockIndexView view)
        {
            await CrewSetup(view);

            var pushObjectEventList = new List<MobileAppObjectSyncType>
            {
                MobileAppObjectSyncType.Break,
                MobileAppObjectSyncType.ClockEvent,
                MobileAppObjectSyncType.DowntimeEvent
            };
            // Disposing first keeps only one push handler alive across repeated appearances.
            _pushObjectEventObs?.Dispose();
            _pushObjectEventObs = _pushObjectEventNotification.Queue.Subscribe(async state =>
            {
                if (state.IsType(pushObjectEventList))
                {
                    _reloadCrewList = true;
                    // The rebuild comes first, so the context refresh and the search filter then
                    // run against the new subject records.
                    await CreateCrewMemberList();
                    await OnClockEventContextChanged(new ContextEventPackage(_timeClock.CurrentContext, ContextEventType.GeofenceNotification));
                    await OnSearchTextChanged(_lastSearchString);
                }
            });
        }

        /// <summary>
        /// Disposes every subscription and nulls its field, so later events no longer reach this
        /// driver. OnViewAppearedAsync and CrewSetup recreate the subscriptions.
        /// </summary>
        protected override void OnViewCompleted()
        {
            _empTapped?.Dispose();
            _empTapped = null;
            _sectionTap?.Dispose();
            _sectionTap = null;
            _clockActionTap?.Dispose();
            _clockActionTap = null;
            _searchTextSub?.Dispose();
            _searchTextSub = null;
            _syncActionTpd?.Dispose();
            _syncActionTpd = null;
            _timeClockSub?.Dispose();
            _timeClockSub = null;
            _pushObjectEventObs?.Dispose();
            _pushObjectEventObs = null;
        }

        /// <summary>
        /// Builds the crew list before wiring the handlers, so taps and context events find
        /// CrewMemberSubjectsList populated. Any failure hides the loading indicator, is reported
        /// and shows a generic error.
        /// </summary>
        async Task CrewSetup(ICrewClockIndexView view)
        {
            try
            {
                View.ShowLoading(LocalizedStrings.LoadingDotDotDot);
                await CreateCrewMemberList();

                _empTapped?.Dispose();
                _empTapped = view.EmployeeTap.Subscribe(async _ => await EmployeeTapped(_));
                _sectionTap?.Dispose();
                _sectionTap = view.SectionTap.Subscribe(async _ => await SectionTapped(_));
                _clockActionTap?.Dispose();
                _clockActionTap = view.ClockActionTapped.Subscribe(OnClockActionTapped);
                _searchTextSub?.Dispose();
                // Every search text change refilters the rows and reassembles the whole list.
                _searchTextSub = view.EmployeeSearchText.Throttle(_searchTextBuffer).Subscribe(async _ => await OnSearchTextChanged(_));
                _syncActionTpd?.Dispose();
                _syncActionTpd = view.SyncActionTap.Subscribe(async _ => await OnSyncActionTapAsync(_));
                _timeClockSub?.Dispose();
                // Context events update the clock flags of existing rows; an error on the stream
                // only shows a generic error message.
                _timeClockSub = _timeClock.ContextEvent.Subscribe(async _ => await OnClockEventContextChanged(_), OnClockEventError);

                View?.HideLoading();
            }
            catch (Exception ex)
            {
                View?.HideLoading();
                _reportingService.HandledException(ex);
                View?.OnError(LocalizedStrings.SorrySomethingWentWrong);
            }
        }

        /// <summary>
        /// Loads the managed employees and limits the time clock's current context to their ids. It
        /// then sorts by full name and builds one subject record per employee state. Returns an
        /// empty list when no employees are managed. Job text is seeded per state: clocked in shows
        /// job and task, on break shows the break label, and clocked out shows nothing.
        /// </summary>
        async Task<IList<CrewMemberSubjects>> SetupCrewSubjectsAsync()
        {
            return await Task.Run(async () =>
            {
                var employees = await _employeeService.GetManagedEmployeesAsync();
                if (employees.IsNullOrEmpty())
                {
                    return new List<CrewMemberSubjects>();
                }
                var idHash = employees.Select( x => x.EmployeeId).ToHashSet();
                return _timeClock.CurrentContext.ForOnly(idHash)
                        .OrderBy(a => a.Employee.FullName)
                        .Select(employeeState =>
                        {
                            var emp = employeeState.Employee;
                            var subject = new CrewMemberSubjects
                            {
                                EmpID = emp.EmployeeId,
                                StartTimeDisplaySub = new BehaviorSubject<string>(string.Empty),
                                EmployeeNameSub = new BehaviorSubject<string>(emp.FullName),
                                IsSelectedSub = new BehaviorSubject<bool>(false),
                                EmpName = emp.FullName
                            };

                            // Only these three state types set JobSub and EmployeeStateSub; a
                            // state of any other type leaves both unset.
                            switch (employeeState)
                            {
                                case ClockedInState clockedInState:
                                    var job = clockedInState.ClockEvent.Job;
                                    var task = clockedInState.ClockEvent.Task;
                                    // Joins only the non-blank parts. Job "Main 12" with task
                                    // "Frame" gives "Main 12 / Frame", a blank job leaves just
                                    // "Frame", and both blank give an empty string.
                                    var jobAndTask = new List<string>();
                                    if (!string.IsNullOrWhiteSpace(job?.NameAndNumber))
                                    {
                                        jobAndTask.Add(job.NameAndNumber);
                                    }
                                    if (!string.IsNullOrWhiteSpace(task?.NameTrim))
                                    {
                                        jobAndTask.Add(task.NameTrim);
                                    }
                                    subject.JobSub = new BehaviorSubject<string>(string.Join(" / ", jobAndTask));

                                    subject.EmployeeStateSub = new BehaviorSubject<EmployeeState>(clockedInState);
                                    break;

                                case OnBreakState onBreakState:
                                    subject.JobSub = new BehaviorSubject<string>(LocalizedStrings.Break);

                                    subject.EmployeeStateSub = new BehaviorSubject<EmployeeState>(onBreakState);
                                    break;

                                case ClockedOutState clockedOutState:
                                    subject.JobSub = new BehaviorSubject<string>(string.Empty);

                                    subject.EmployeeStateSub = new BehaviorSubject<EmployeeState>(clockedOutState);
                                    break;
                            }

                            return subject;
                        }).EmptyIfNull().ToList();
            });
        }

        /// <summary>
        /// Toggles selection for an employee id. The first matching record's current value decides
        /// the new value, which is then applied to every record with that id so duplicates stay in
        /// step. An unknown id does nothing.
        /// </summary>
        async Task EmployeeTapped(int employeeId)
        {
            await Task.Run(() =>
            {
                var mem = CrewMemberSubjectsList.FirstOrDefault(a => employeeId == a.EmpID);
                if (mem != null)
                {
                    bool select = !mem.IsSelected;
                    var compareList = CrewMemberSubjectsList.Where(a => employeeId == a.EmpID);
                    foreach (var member in compareList)
                        member.IsSelected = select;
                }
            });
        }

        /// <summary>
        /// Toggles a header and copies its new state to every member in its EmpIds. For the
        /// everyone header, EmpIds come from the rows passed to the last AssembleListGroup call, so
        /// while a search is active only the matching members get selected.
        /// </summary>
        async Task SectionTapped(int sectionIndex)
        {
            await Task.Run(() =>
            {
                var header = CrewHeaderSubsList.FirstOrDefault(x => x.SectionIndex == sectionIndex);
                if (header != null)
                {
                    header.IsSelected = !header.IsSelected;

                    var emps = new HashSet<int>(header.EmpIds);
                    var updatedList = CrewMemberSubjectsList.Where(a => emps.Contains(a.EmpID));
                    foreach (var item in updatedList)
                    {
                        if (item != null)
                        {
                            item.IsSelected = header.IsSelected;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Applies a context event to the existing subject records while holding the semaphore.
        /// Only managed employees already in CrewMemberSubjectsList are updated; an employee not
        /// yet in the list needs a rebuild. A return inside the Task.Run lambda still reaches
        /// finally, so the semaphore is released.
        /// </summary>
        async Task OnClockEventContextChanged(ContextEventPackage contextEvent)
        {
            try
            {
                await _semaphore.WaitAsync();

                await Task.Run(async () =>
                {
                    var employees = await _employeeService.GetManagedEmployeesAsync();
                    if (employees.IsNullOrEmpty())
                    {
                        return;
                    }

                    var idHash = employees.Select(x => x.EmployeeId).ToHashSet();

                    var eventContext = contextEvent?.Context;
                    // Stops when the event carries no context or the crew list has not been built
                    // yet.
                    if (eventContext == null || CrewMemberSubjectsList.IsNullOrEmpty())
                    {
                        return;
                    }

                    foreach (var employeeState in eventContext.ForOnly(idHash))
                    {
                        if (employeeState?.Employee == null)
                        {
                            continue;
                        }

                        var employee = employeeState.Employee;
                        var crewMemberSubject = CrewMemberSubjectsList.FirstOrDefault(a => a.EmpID == employee.EmployeeId);

                        if (crewMemberSubject == null)
                            continue;

                        switch (employeeState)
                        {
                            case ClockedInState clockedInState:
                                crewMemberSubject.EmployeeState = clockedInState;
                                crewMemberSubject.IsClockedIn = true;
                                crewMemberSubject.IsOnBreak = false;
                                var job = clockedInState.ClockEvent.Job;
                                var task = clockedInState.ClockEvent.Task;
                                var jobAndTask = new List<string>();
                                if (!string.IsNullOrWhiteSpace(job?.NameAndNumber))
                                {
                                    jobAndTask.Add(job.NameAndNumber);
                                }
                                if (!string.IsNullOrWhiteSpace(task?.NameTrim))
                                {
                                    jobAndTask.Add(task.NameTrim);
                                }
                                crewMemberSubject.JobAndTask = string.Join(" / ", jobAndTask);
                                break;

                            // On break counts as clocked in, so the clocked-in counts used by the
                            // action handlers include members on break.
                            case OnBreakState onBreakState:
                                crewMemberSubject.EmployeeState = onBreakState;
                                crewMemberSubject.IsClockedIn = true;
                                crewMemberSubject.IsOnBreak = true;
                                crewMemberSubject.JobAndTask = LocalizedStrings.Break;
                                break;

                            // Clocking out also resets the accumulated break duration to zero.
                            case ClockedOutState clockedOutState:
                                crewMemberSubject.EmployeeState = clockedOutState;
                                crewMemberSubject.IsClockedIn = false;
                                crewMemberSubject.IsOnBreak = false;
                                crewMemberSubject.BreaksDuration = TimeSpan.Zero;
                                crewMemberSubject.JobAndTask = string.Empty;
                                break;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                View?.OnError(LocalizedStrings.SorrySomethingWentWrong);
            }
            finally
            {
                ReleaseSemaphore(_semaphore);
            }
        }

        /// <summary>
        /// Builds the action sheet from the states of the selected members. For example, one
        /// clocked-out member and one member on break selected gives clock in, switch, end break
        /// and clock out. SortedDictionary lists the options in CrewClockOptionType key order, not
        /// in the order they were added. With nothing selected, only a warning is shown.
        /// </summary>
        void OnClockActionTapped(object obj)
        {
            var currentCrewCount = GetSelectedCrew().Count;
            var currentCrewCountClockIn = GetSelectedAndClockedInCrew().Count;

            if (currentCrewCount == 0)
            {
                View?.ShowWarningAlert(LocalizedStrings.NoCrewSelected, LocalizedStrings.Warning, LocalizedStrings.Ok);
            }
            else
            {
                var actionOptions = new SortedDictionary<CrewClockOptionType, string>();

                if (AnyCrewSelectedClockedOut())
                {
                    actionOptions[CrewClockOptionType.ClockIn] = LocalizedStrings.ClockCrewIn;
                }
                if (AnyCrewSelectedClockedInNotOnBreak())
                {
                    actionOptions[CrewClockOptionType.SwitchCrew] = LocalizedStrings.SwitchCrew;
                    actionOptions[CrewClockOptionType.StartBreak] = LocalizedStrings.StartCrewBreak;
                    actionOptions[CrewClockOptionType.ClockOut] = LocalizedStrings.ClockCrewOut;
                }
                if (AnyCrewSelectedOnBreak())
                {
                    actionOptions[CrewClockOptionType.SwitchCrew] = LocalizedStrings.SwitchCrew;
                    actionOptions[CrewClockOptionType.EndBreak] = LocalizedStrings.EndCrewBreak;
                    if (actionOptions.ContainsKey(CrewClockOptionType.ClockOut))
                    {
                        actionOptions.Remove(CrewClockOptionType.ClockOut);
                    }
                    actionOptions[CrewClockOptionType.ClockOut] = LocalizedStrings.ClockCrewOut;
                }

                // The title shows the selected count, and the view calls back with the option type
                // that was chosen.
                View?.OnActionButtonTapped(string.Format(LocalizedStrings.CrewSelectedInt, currentCrewCount), actionOptions, (type, ex) =>
                {
                    SwitchClockAction(type);
                });
            }
        }

        /// <summary>
        /// Dispatches the chosen option; any other value does nothing.
        /// </summary>
        void SwitchClockAction(CrewClockOptionType type)
        {
            switch (type)
            {
                case CrewClockOptionType.ClockIn:
                    ClockInTapped();
                    break;

                case CrewClockOptionType.ClockOut:
                    ClockOutTapped();
                    break;

                case CrewClockOptionType.SwitchCrew:
                    SwitchCrewTapped();
                    break;

                case CrewClockOptionType.StartBreak:
                    StartBreakTapped();
                    break;

                case CrewClockOptionType.EndBreak:
                    EndBreakTapped();
                    break;
            }
        }

        /// <summary>
        /// Records Start and opens the job picker; picking a job and then a task ends in
        /// DisplayCrewConfirmPage. The warning about members already clocked in, for example 2 of
        /// 5, is raised after the picker has been pushed.
        /// </summary>
        void ClockInTapped()
        {
            var currentCrewCountClockIn = GetSelectedAndClockedInCrew().Count;
            _currentClockAction = ClockAction.Start;

            ShowJobPicker();

            if (currentCrewCountClockIn > 0)
            {
                View.ShowWarningAlert
                (
                    string.Format(LocalizedStrings.IntOfTheEmployeesSelectedAreAlreadyClockedInAndWillBeSwitched, currentCrewCountClockIn),
                    LocalizedStrings.Warning,
                    LocalizedStrings.Ok
                );
            }
        }

        /// <summary>
        /// Clock out needs no job or task, so it goes straight to the confirm view with nulls. It
        /// goes ahead only when every selected member is clocked in, with on break counting as
        /// clocked in. For example, 3 selected with 2 clocked in shows an alert and stops.
        /// </summary>
        void ClockOutTapped()
        {
            var currentCrewCount = GetSelectedCrew().Count;
            var currentCrewCountClockIn = GetSelectedAndClockedInCrew().Count;
            _currentClockAction = ClockAction.Stop;

            if (currentCrewCountClockIn == 0)
            {
                View.ShowWarningAlert(LocalizedStrings.NoneOfTheEmployeesSelectedAreClockedIn, LocalizedStrings.Alert, LocalizedStrings.Ok);
            }
            else
            {
                if (currentCrewCount != currentCrewCountClockIn)
                {
                    View.ShowWarningAlert(LocalizedStrings.SomeOfTheEmployeesSelectedAreNotClockedIn, LocalizedStrings.Alert, LocalizedStrings.Ok);
                    return;
                }

                DisplayCrewConfirmPage(null, null);
            }
        }

        /// <summary>
        /// Records Switch and opens the job picker as clock in does; selected members who are off
        /// the clock get a warning that they will be clocked in.
        /// </summary>
        void SwitchCrewTapped()
        {
            var currentCrewCount = GetSelectedCrew().Count;
            var currentCrewCountClockIn = GetSelectedAndClockedInCrew().Count;
            _currentClockAction = ClockAction.Switch;

            ShowJobPicker();

            if (currentCrewCount != currentCrewCountClockIn)
            {
                View.ShowWarningAlert(LocalizedStrings.SomeOfTheEmployeesSelectedAreOffTheClockAndWillBeClockedIn, LocalizedStrings.Alert, LocalizedStrings.Ok);
            }
        }

        /// <summary>
        /// Chains alerts before the break confirmation. If any selected member is already on break,
        /// that alert always goes on to the not-clocked-in alert, whatever the reply, and that
        /// alert then leads to the confirmation. On-break members also count as clocked in, so the
        /// second branch fires only when some selected member is clocked out.
        /// </summary>
        void StartBreakTapped()
        {
            var currentCrewCount = GetSelectedCrew().Count;
            var currentCrewCountClockIn = GetSelectedAndClockedInCrew().Count;
            var currentCrewCountOnBreak = GetSelectedAndOnBreakCrew().Count;

            _currentClockAction = ClockAction.StartBreak;

            void AlreadyOnBreakAlert()
            {
                View.ShowWarningAlertWithCallBack
                (
                    LocalizedStrings.SomeOfTheEmployeesSelectedAreAlreadyOnBreakAndWillNotBeAaffected,
                    LocalizedStrings.Warning,
                    LocalizedStrings.Ok,
                    (confirm, exc) => ShowNotClockedInStartBreakAlert()
                );
            }
            if (currentCrewCountOnBreak > 0)
            {
                AlreadyOnBreakAlert();
            }
            else if (currentCrewCount != currentCrewCountClockIn)
            {
                ShowNotClockedInStartBreakAlert();
            }
            else
            {
                ConfirmStartBreak();
            }
        }

        /// <summary>
        /// Same chain for ending breaks. If any selected member is not on break, the not-on-break
        /// alert is shown first. It always goes on to the not-clocked-in alert and then to the
        /// confirmation.
        /// </summary>
        void EndBreakTapped()
        {
            var currentCrewCount = GetSelectedCrew().Count;
            var currentCrewCountClockIn = GetSelectedAndClockedInCrew().Count;
            var currentCrewCountOnBreak = GetSelectedAndOnBreakCrew().Count;

            _currentClockAction = ClockAction.EndBreak;

            void NotOnBreakAlert()
            {
                View.ShowWarningAlertWithCallBack
                (
                    LocalizedStrings.SomeOfTheEmployeesSelectedAreNotOnBreakAndWillNotBeAffected,
                    LocalizedStrings.Warning,
                    LocalizedStrings.Ok,
                    (confirm, exc) => ShowNotClockedInEndBreakAlert()
                );
            }

            if (currentCrewCount != currentCrewCountOnBreak)
            {
                NotOnBreakAlert();
            }
            else if (currentCrewCount != currentCrewCountClockIn)
            {
                ShowNotClockedInEndBreakAlert();
            }
            else
            {
                ConfirmEndBreak();
            }
        }

        void OnClockEventError(Exception ex)
        {
            View?.OnError(LocalizedStrings.SorrySomethingWentWrong);
        }

        /// <summary>
        /// Builds the flattened row list. Each of the newest three histories that has members in
        /// crewMemberObs contributes its header followed by those members. The everyone header and
        /// all of crewMemberObs come last, so a member can appear under several headers and again
        /// under everyone. Failures are reported and leave the view's previous list in place; these
        /// include a duplicate CrewHistoryId in ToDictionary.
        /// </summary>
        async Task AssembleListGroup(List<CrewMemberObservables> crewMemberObs)
        {
            try
            {
                // get the last 3 histories
                var orderedHistories = (await _employeeService.GetAllCrewHistories()).EmptyIfNull()
                    .OrderByDescending(a => a.DateCreated);
                // orderedHistories is newest first, so TakeLast picks the oldest surplus entries:
                // with 5 histories, the last 2 are deleted.
                var histories = orderedHistories.Take(HistoryFetchCount).ToList();
                var historyCount = orderedHistories.Count();
                
                if (historyCount > HistoryFetchCount)
                {
                    var historyForDeletion = orderedHistories.TakeLast(historyCount - HistoryFetchCount);
                    await _employeeService.DeleteCrewHistories(historyForDeletion);
                }
                
                var headerObservablesOrder = new List<object>();
                // The headers must be built before the map, because the map reads
                // CrewHeaderObsList, which SetupHeaderObservables fills.
                SetupCrewHeadersSubjects(histories, crewMemberObs);
                SetupHeaderObservables();
                var mapIdHeaderObs = CrewHeaderObsList.ToDictionary(a => a.CrewHistoryId);
                foreach (var hist in histories)
                {
                    var employeeIdHashSet = new HashSet<int>(hist.CrewMemberIds);
                    var memObs = crewMemberObs.Where(a => employeeIdHashSet.Contains(a.EmpID));
                    if (!memObs.IsNullOrEmpty())
                    {
                        if (mapIdHeaderObs.ContainsKey(hist.CrewHistoryId))
                        {
                            headerObservablesOrder.Add(mapIdHeaderObs[hist.CrewHistoryId]);                            
                        }
                        headerObservablesOrder.AddRange(memObs);
                    }
                }

                // The everyone header uses CrewHistoryId 0. It is placed after the history groups
                // and is followed by all of the passed member rows.
                if (mapIdHeaderObs.ContainsKey(0))
                {
                    headerObservablesOrder.Add(mapIdHeaderObs[0]);
                }
                headerObservablesOrder.AddRange(crewMemberObs);
                CrewMembers = headerObservablesOrder;
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
            }
        }

        /// <summary>
        /// Wraps each header subject record as an observable record for the view, reusing the same
        /// subject instances.
        /// </summary>
        void SetupHeaderObservables()
        {
            CrewHeaderObsList = CrewHeaderSubsList.Select(a => new CrewHeaderObservable()
            {
                IsSelectedObs = a.IsSelectedSub,
                HeaderTextObs = a.HeaderNameSub,
                SectionIndex = a.SectionIndex,
                CrewHistoryId = a.CrewHistoryId
            }).ToList();
        }

        /// <summary>
        /// Creates one header per history with section indexes 0, 1, 2 in newest-first order, then
        /// the everyone header at the next index. With 2 histories, the everyone header gets index
        /// 2. SectionTapped finds headers by these indexes. Errors are shown and reported.
        /// </summary>
        void SetupCrewHeadersSubjects(List<CrewHistory> histories, List<CrewMemberObservables> crewMemberObs)
        {
            try
            {
                var index = 0;
                CrewHeaderSubsList = histories.Select(x =>
                {
                    // Header text formats the history date with the signed-in user's date-time
                    // format.
                    var name = string.Format(LocalizedStrings.CrewFromDate, x.GetDateTimeString(_employeeService.User.DateTimeFormat));
                    return new CrewHeaderSubjects()
                    {
                        IsSelectedSub = new BehaviorSubject<bool>(false),
                        HeaderNameSub = new BehaviorSubject<string>(name),
                        EmpIds = x.CrewMemberIds,
                        SectionIndex = index++,
                        CrewHistoryId = x.CrewHistoryId
                    };
                }).ToList();

                var everyone = new CrewHeaderSubjects()
                {
                    IsSelectedSub = new BehaviorSubject<bool>(false),
                    HeaderNameSub = new BehaviorSubject<string>(LocalizedStrings.Everyone)
                };
                everyone.EmpIds = crewMemberObs.Select(a => a.EmpID).ToList();
                everyone.SectionIndex = index++;
                everyone.CrewHistoryId = 0;
                CrewHeaderSubsList.Add(everyone);
            }
            catch (Exception ex)
            {
                View.OnError(LocalizedStrings.SorrySomethingWentWrong);
                _reportingService.HandledException(ex);
            }
        }

        /// <summary>
        /// Reads one value from ContextEvent and keeps the ClockedInState entries of the given
        /// members; members on break or clocked out drop out here. Breaks are then started for the
        /// rest and the selection is cleared. Any failure hides loading and shows a generic error.
        /// </summary>
        async Task TakeBreak(List<CrewMemberSubjects> crewMemSubs)
        {
            try
            {
                var clockedInStates = await Task.Run(async () =>
                {
                    var memberIds = new HashSet<int>(crewMemSubs.Select(x => x.EmpID));
                    return await _timeClock.ContextEvent
                        .FirstOrDefaultAsync()
                        .SelectMany(x => x.Context.CurrentState)
                        .Where(x => memberIds.Contains(x.Employee.EmployeeId))
                        .OfType<ClockedInState>()
                        .ToArray();
                });

                View?.ShowLoading(LocalizedStrings.StartingBreak);
                await _timeClock.StartBreaks(clockedInStates);
                View?.ShowSuccess(LocalizedStrings.CrewOnBreak);
                UnselectAll();
                View?.HideLoading();
            }
            catch (Exception ex)
            {
                View?.HideLoading();
                _reportingService.HandledException(ex);
                View?.OnError(LocalizedStrings.SorrySomethingWentWrong);
            }
        }

        /// <summary>
        /// Mirrors TakeBreak but keeps only OnBreakState entries before ending their breaks.
        /// </summary>
        async Task EndBreak(List<CrewMemberSubjects> crewMemSubs)
        {
            try
            {
                var onBreakStates = await Task.Run(async () =>
                {
                    var memberIds = new HashSet<int>(crewMemSubs.Select(x => x.EmpID));
                    return await _timeClock.ContextEvent
                        .FirstOrDefaultAsync()
                        .SelectMany(x => x.Context.CurrentState)
                        .Where(x => memberIds.Contains(x.Employee.EmployeeId))
                        .OfType<OnBreakState>()
                        .ToArray();
                });

                View?.ShowLoading(LocalizedStrings.EndingBreak);
                await _timeClock.EndBreaks(onBreakStates);
                View?.ShowSuccess(LocalizedStrings.CrewBreakFinished);
                UnselectAll();
                View?.HideLoading();
            }
            catch (Exception ex)
            {
                View?.HideLoading();
                _reportingService.HandledException(ex);
                View?.OnError(LocalizedStrings.SorrySomethingWentWrong);
            }
        }

        /// <summary>
        /// Filters rows with the lowercased, trimmed search text matched against the name and job
        /// text of each record. For example, "frame" matches a member whose JobAndTask is "Main 12
        /// / Frame". Blank text shows all rows. The text is saved first so that reloads can reapply
        /// it.
        /// </summary>
        async Task OnSearchTextChanged(string searchText)
        {
            _lastSearchString = searchText;

            await Task.Run(async () =>
            {
                var searchString = searchText?.ToLower()?.Trim() ?? string.Empty;
                if (string.IsNullOrWhiteSpace(searchString))
                {
                    await AssembleListGroup(CrewMemObservablesList);
                }
                else
                {
                    var filterd = CrewMemberSubjectsList.Where(x =>
                    {
                        var crewInfo = x.EmpName + " " + x.JobAndTask;
                        return crewInfo.ToLower().Contains(searchString);
                    }).Select(a => a.EmpID).ToHashSet();
                    var crewMembers = CrewMemObservablesList.Where(a => filterd.Contains(a.EmpID)).ToList();
                    await AssembleListGroup(crewMembers);
                }

            });
        }

        /// <summary>
        /// Job picker: picking a job opens the task picker for that job, and the picker's refresh
        /// action syncs jobs.
        /// </summary>
        void ShowJobPicker()
        {
            var pickerParams = new JobPickerParams
            (
                () => _pickerHelper.GetJobItems(true, PickerType.JobPicker),
                jobItem => ShowTaskPicker(jobItem.Job),
                null,
                () => _synchronizer.SyncJobs(),
                true,
                string.Empty,
                PickerType.JobPicker
            );

            View.PushJobPicker(pickerParams);
        }

        /// <summary>
        /// Picking a task completes the flow by opening the confirm view with the job and task; the
        /// refresh action syncs tasks.
        /// </summary>
        void ShowTaskPicker(Job job)
        {
            var pickerParams = new TaskPickerParams
            (
                () => _pickerHelper.GetTaskItems(job, true),
                taskItem => DisplayCrewConfirmPage(job, taskItem.Task),
                null,
                () => _synchronizer.SyncTasks(),
                string.Empty,
                PickerType.TaskPicker
            );

            View.PushTaskPickerView(pickerParams);
        }

        /// <summary>
        /// Sends the current action and the selected ids to the confirm view, then clears the
        /// selection. An empty selection keeps the previously stored ids in _selectedEmpArray,
        /// which stays null if nothing was ever selected.
        /// </summary>
        void DisplayCrewConfirmPage(Job job, TaskCode task)
        {
            var employeeIds = GetSelectedCrew().Select(e => e.EmpID).ToArray();
            if (!employeeIds.IsNullOrEmpty())
            {
                _selectedEmpArray = employeeIds;
            }

            var confirmParams = new CrewClockConfirmParams(_currentClockAction, _selectedEmpArray, null, job, task);
            View.PushCrewClockConfirmView(confirmParams);
            UnselectAll();
        }

        /// <summary>
        /// Checks connectivity before taking the semaphore, syncs employees and then in-progress
        /// clock events, then forces a rebuild and reapplies the last search. The rebuild calls do
        /// not take the semaphore themselves, so holding it here does not block them. Errors show a
        /// refresh-specific message.
        /// </summary>
        async Task OnSyncActionTapAsync(object obj)
        {
            if (!_networkService.GetInternetReachability())
            {
                View?.OnError(LocalizedStrings.NoNetworkAvailable);
                return;
            }

            try
            {
                await _semaphore.WaitAsync();

                View?.ShowLoading(LocalizedStrings.SyncingCrew);
                await Task.Run(async () =>
                {
                    await _synchronizer.SyncEmployees();
                    await _synchronizer.SyncClockEventsInProgress();
                });

                _reloadCrewList = true;
                await CreateCrewMemberList();
                await OnSearchTextChanged(_lastSearchString);
                View?.HideLoading();
            }
            catch (Exception ex)
            {
                View?.HideLoading();
                View?.OnError(LocalizedStrings.UnableToRefreshCrewPleaseTryAgain);
                _reportingService.HandledException(ex);
            }
            finally
            {
                ReleaseSemaphore(_semaphore);
            }
        }

        /// <summary>
        /// Clears member and header selection on a background task that is not awaited, so callers
        /// carry on before the flags are reset.
        /// </summary>
        void UnselectAll()
        {
            Task.Run(() =>
            {
                if (CrewMemberSubjectsList != null)
                {
                    foreach (var item in CrewMemberSubjectsList)
                    {
                        if (item.IsSelected)
                        {
                            item.IsSelected = false;
                        }
                    }
                }

                if (CrewHeaderSubsList != null)
                {
                    foreach (var item in CrewHeaderSubsList)
                    {
                        if (item.IsSelected)
                        {
                            item.IsSelected = false;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// These selection queries read CrewMemberSubjectsList as it stands at call time, so they
        /// expect the list to have been built already.
        /// </summary>
        List<CrewMemberSubjects> GetSelectedCrew()
        {
            return CrewMemberSubjectsList.Where(t => t.IsSelected).ToList();
        }

        List<CrewMemberSubjects> GetSelectedAndClockedInCrew()
        {
            return CrewMemberSubjectsList.Where(t => t.IsSelected && t.IsClockedIn).ToList();
        }

        List<CrewMemberSubjects> GetSelectedAndOnBreakCrew()
        {
            return CrewMemberSubjectsList.Where(t => t.IsSelected && t.IsOnBreak).ToList();
        }

        /// <summary>
        /// Rebuilds subjects only on first use or when _reloadCrewList is set, and always
        /// reassembles the rows afterwards. The flag is cleared before the rebuild starts, so a
        /// reload requested during the rebuild is honored on the next call.
        /// </summary>
        async Task CreateCrewMemberList()
        {
            await Task.Run(async () =>
            {
                if (CrewMemberSubjectsList == null || _reloadCrewList)
                {
                    _reloadCrewList = false;
                    var subjects = await SetupCrewSubjectsAsync();
                    CrewMemObservablesList = subjects.Select(a => new CrewMemberObservables
                    {
                        EmpID = a.EmpID,
                        StartTimeDisplayObs = a.StartTimeDisplaySub,
                        JobNameObs = a.JobSub,
                        CrewNameObs = a.EmployeeNameSub,
                        IsSelectedObs = a.IsSelectedSub,
                        EmployeeStateObs = a.EmployeeStateSub
                    }).ToList();
                    CrewMemberSubjectsList = subjects;
                }
                await AssembleListGroup(CrewMemObservablesList);
            });
        }

        /// <summary>
        /// Releases only when the count is zero; with a maximum count of 1, releasing at count 1
        /// would throw SemaphoreFullException.
        /// </summary>
        void ReleaseSemaphore(SemaphoreSlim semaphore)
        {
            if (semaphore != null && semaphore.CurrentCount == 0)
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// These checks decide which actions OnClockActionTapped offers; each one re-reads the
        /// current selection.
        /// </summary>
        bool AnyCrewSelectedClockedInNotOnBreak()
        {
            return GetSelectedCrew().Any(t => t.IsClockedIn && !t.IsOnBreak);
        }

        bool AnyCrewSelectedOnBreak()
        {
            return GetSelectedCrew().Any(t => t.IsOnBreak);
        }

        bool AnyCrewSelectedClockedOut()
        {
            return GetSelectedCrew().Any(t => !t.IsClockedIn);
        }

        /// <summary>
        /// Goes on to the break confirmation whichever button is pressed on the warning.
        /// </summary>
        void ShowNotClockedInStartBreakAlert()
        {
            View.ShowWarningAlertWithCallBack
            (
                LocalizedStrings.SomeOfTheEmployeesSelectedAreNotClockedInAndWillNotBeAffected,
                LocalizedStrings.Warning,
                LocalizedStrings.Ok,
                (confirm, exc) => ConfirmStartBreak()
            );
        }

        /// <summary>
        /// On Yes, re-reads the selection at confirm time and passes the clocked-in members to
        /// TakeBreak, which keeps only those not already on break.
        /// </summary>
        void ConfirmStartBreak()
        {
            View.ShowConfirmationAlertAsync
            (
                LocalizedStrings.TakeBreak,
                LocalizedStrings.StartBreakForTheSelectedCrew,
                LocalizedStrings.Yes,
                LocalizedStrings.Nevermind,
                async (confirm, exc) =>
                {
                    if (confirm)
                    {
                        await TakeBreak(GetSelectedAndClockedInCrew());
                    }
                }
            );
        }

        void ShowNotClockedInEndBreakAlert()
        {
            View.ShowWarningAlertWithCallBack
            (
                LocalizedStrings.SomeOfTheEmployeesSelectedAreNotClockedInAndWillNotBeAffected,
                LocalizedStrings.Warning,
                LocalizedStrings.Ok,
                (confirm, exc) => ConfirmEndBreak()
            );
        }

        /// <summary>
        /// The clocked-in selection passed to EndBreak includes members on break, and EndBreak
        /// keeps only the OnBreakState entries.
        /// </summary>
        void ConfirmEndBreak()
        {
            View.ShowConfirmationAlertAsync
            (
                LocalizedStrings.EndBreak,
                LocalizedStrings.EndBreakForTheSelectedCrew,
                LocalizedStrings.Yes,
                LocalizedStrings.Nevermind,
                async (confirm, exc) =>
                {
                    if (confirm)
                    {
                        await EndBreak(GetSelectedAndClockedInCrew());
                    }
                }
            );
        }
    }
}
