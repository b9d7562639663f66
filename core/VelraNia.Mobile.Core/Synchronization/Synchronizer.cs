using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Domain.Jobs;
using VelraNia.Mobile.Domains;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Attestation;
using VelraNia.Mobile.Services.ClockEvents;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Geofences;
using VelraNia.Mobile.Services.Groups;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Reminders;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.Storage;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.WebApi;
using Serilog;
using Attachment = VelraNia.Mobile.Domain.Attachment;

namespace VelraNia.Mobile.Core.Synchronization
{
    /// <summary>
    /// Sends the clock events recorded on this device and pulls what changed on the server since the last sync
    /// of each kind of data (the times kept by <see cref="ISyncSettingsService"/>).
    /// </summary>
    public class Synchronizer : ISynchronizer
    {
        private readonly IDataAccess<CompanySettings> _companySettingsDataAccess;
        private readonly INetworkStatus _networkStatus;
        private readonly IKeyValueStore _keyValueStore;
        private readonly IJobApi _jobApi;
        private readonly ITaskApi _taskApi;
        private readonly IGroupApi _groupApi;
        private readonly IAttestationApi _attestationApi;
        private readonly IAuthApi _authApi;
        private readonly IEmployeeApi _employeeApi;
        private readonly IRemindersApi _remindersApi;
        private readonly ILogger _logger;
        private readonly IJobService _jobService;
        private readonly IAttestationService _attestationService;
        private readonly IClockEventService _clockEventService;
        private readonly ITimeClock _timeClock;
        private readonly IReportingService _reportingService;
        private readonly Func<User> _getUser;
        private readonly IReminderDefaults _reminderDefaults;
        private readonly IEmployeeService _employeeService;
        private readonly ICommentService _commentService;
        private readonly IGroupService _groupService;
        private readonly ICustomerService _customerService;
        private readonly ITaskService _taskService;
        private readonly ISyncSettingsService _syncSettingsService;
        private readonly IDomainMapper<EmployeePermission, EmployeePermissionModel> _employeePermissionMapper;
        private readonly IDomainMapper<CompanySettings, CompanySettingsModel> _companySettingsMapper;
        private readonly IInvoiceService _invoiceService;
        private readonly IQuoteService _quoteService;
        private readonly IGeofenceService _geofenceService;
        private readonly IDomainSyncAdapter _clockEventSyncAdapter;
        private readonly BehaviorSubject<SyncQueueEventPackage> _syncQueueSubject;

        public event EventHandler ClockEventStateSynced;

        public IObservable<SyncQueueEventPackage> SyncQueueEvent => _syncQueueSubject;

        public Synchronizer(IDataAccess<ClockEvent> clockEventDataAccess,
                            IDataAccess<ClockEventBreak> clockEventBreakDataAccess,
                            IDataAccess<ClockEventFaceAttachment> faceAttachmentDataAccess,
                            IDataAccess<CompanySettings> companySettingsDataAccess,
                            IDataAccess<JobStage> jobStageDataAccess,
                            INetworkStatus networkStatus,
                            IKeyValueStore keyValueStore,
                            IClockEventApi clockEventApi,
                            IClockEventSyncApi clockEventSyncApi,
                            IJobApi jobApi,
                            ITaskApi taskApi,
                            IGroupApi groupApi,
                            IAttestationApi attestationApi,
                            IAuthApi authApi,
                            IEmployeeApi employeeApi,
                            ILogger logger,
                            IJobService jobService,
                            IAttestationService attestationService,
                            IClockEventService clockEventService,
                            ITimeClock timeClock,
                            IReportingService reportingService,
                            Func<User> getUser,
                            IStorageManager storageManager,
                            IReminderDefaults reminderDefaults,
                            IRemindersApi remindersApi,
                            IEmployeeService employeeService,
                            ICommentService commentService,
                            IGroupService groupService,
                            ICustomerService customerService,
                            ITaskService taskService,
                            ISyncSettingsService syncSettingsService,
                            IDomainMapper<Attachment, AttachmentCreationResult> attachmentMapper,
                            IDomainMapper<EmployeePermission, EmployeePermissionModel> employeePermissionMapper,
                            IDomainMapper<CompanySettings, CompanySettingsModel> companySettingsMapper,
                            IInvoiceService invoiceService,
                            IStorageUtils storageUtils,
                            IQuoteService quoteService,
                            IGeofenceService geofenceService)
        {
            _companySettingsDataAccess = companySettingsDataAccess;
            _networkStatus = networkStatus;
            _keyValueStore = keyValueStore;
            _jobApi = jobApi;
            _taskApi = taskApi;
            _groupApi = groupApi;
            _attestationApi = attestationApi;
            _authApi = authApi;
            _employeeApi = employeeApi;
            _remindersApi = remindersApi;
            _logger = logger;
            _jobService = jobService;
            _attestationService = attestationService;
            _clockEventService = clockEventService;
            _timeClock = timeClock;
            _reportingService = reportingService;
            _getUser = getUser;
            _reminderDefaults = reminderDefaults;
            _employeeService = employeeService;
            _commentService = commentService;
            _groupService = groupService;
            _customerService = customerService;
            _taskService = taskService;
            _syncSettingsService = syncSettingsService;
            _employeePermissionMapper = employeePermissionMapper;
            _companySettingsMapper = companySettingsMapper;
            _invoiceService = invoiceService;
            _quoteService = quoteService;
            _geofenceService = geofenceService;

            // The adapter and its support object are built here. The same clockEventSyncApi,
            // reportingService and timeClock instances go to both.
            var clockEventSupport = new ClockEventSyncAdapterSupport(clockEventSyncApi, faceAttachmentDataAccess, reportingService, timeClock, storageManager, storageUtils);
            _clockEventSyncAdapter = new ClockEventSyncAdapter(clockEventSupport, clockEventApi, clockEventSyncApi, clockEventService, clockEventDataAccess, reportingService, timeClock);
            // The initial value gives the first subscriber an empty queue with no event type
            // instead of nothing.
            _syncQueueSubject = new BehaviorSubject<SyncQueueEventPackage>(new SyncQueueEventPackage { ClockEvents = Enumerable.Empty<ClockEvent>() });
        }

        #region Sync all

        /// <summary>
        /// The timeout only ends the wait. The default is 5 * 60 * 1000 = 300,000 ms, five minutes.
        /// When the delay wins, only a warning is logged and the steps keep running in the
        /// background; nothing cancels them.
        /// </summary>
        public async Task SyncAll(SyncMode mode = SyncMode.Full, int timeout = 5 * 60 * 1000)
        {
            var sync = SyncAllSteps();
            // Task.WhenAny never rethrows. If the steps fail before the delay ends, the exception
            // stays on sync and is not raised here.
            if (await Task.WhenAny(sync, Task.Delay(timeout)) != sync)
            {
                _logger.Warning("Synchronizer.SyncAll - not done after {0} ms", timeout);
            }
        }

        private async Task SyncAllSteps()
        {
            if (!IsReady())
            {
                return;
            }

            // The steps run one after another. Pull-based steps and the settings and permissions
            // steps catch and report their own errors, so a failure there does not stop the later
            // steps. An exception from the clock event push or from the quote and invoice calls
            // ends the chain.
            await SyncClockEvents();
            await SyncCompanySettings();
            await RefreshPermissionStatus();
            await SyncEmployees();
            await SyncGroups();
            await SyncJobs();
            await SyncTasks();
            await SyncAttestation();
            await SyncDefaultReminders();
            await SyncCustomers();
            await SyncNewComments();
            await _quoteService.SyncNewQuotesAsync();
            await _quoteService.UpdateQuoteSettingsAsync();
            await _invoiceService.SyncNewInvoicesAsync();

            // The time clock is reloaded only after every step above has completed without
            // throwing, so it sees all the newly stored data.
            await _timeClock.ReloadAsync(ContextEventType.Synced);
        }

        #endregion

        #region Reference data

        /// <summary>
        /// Returns true only when the settings were stored and the sync time saved. It returns
        /// false when not ready, when the server sends nothing, or on any exception.
        /// </summary>
        public async Task<bool> SyncCompanySettings()
        {
            if (!IsReady())
            {
                return false;
            }

            try
            {
                var model = await _authApi.GetCompanySettings();
                if (model == null)
                {
                    return false;
                }

                _companySettingsDataAccess.Update(_companySettingsMapper.MapToEntity(model));
                var settings = _syncSettingsService.GetSettings();
                // The device clock is used here, unlike Pull, which keeps the server's
                // package.SyncDate.
                settings.LastSyncCompanySettings = DateTime.UtcNow;
                await _syncSettingsService.SaveSettingsAsync(settings);
                return true;
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex, "Synchronizer.SyncCompanySettings");
                return false;
            }
        }

        /// <summary>
        /// Needs a current employee. The fresh permission is saved first and then the same employee
        /// is logged in again with it.
        /// </summary>
        public async Task RefreshPermissionStatus()
        {
            var employee = _employeeService.User;
            if (employee == null || !IsReady())
            {
                return;
            }

            try
            {
                var permission = _employeePermissionMapper.MapToEntity(await _authApi.GetPermissions());
                // A null permission leaves the stored permission and the session as they were, and
                // the sync time is not moved.
                if (permission == null)
                {
                    return;
                }

                _employeeService.SaveEmployeePermission(permission);
                _employeeService.LogInUser(employee, permission);
                var settings = _syncSettingsService.GetSettings();
                settings.LastSyncPermissions = DateTime.UtcNow;
                await _syncSettingsService.SaveSettingsAsync(settings);
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex, "Synchronizer.RefreshPermissionStatus");
            }
        }

        public Task<bool> SyncEmployees()
        {
            return Pull(nameof(SyncEmployees),
                        s => s.LastSyncEmployees,
                        (s, date) => s.LastSyncEmployees = date,
                        _employeeApi.GetEmployeeSyncPackageAsync,
                        package =>
                        {
                            _employeeService.SynchronizeEmployees(package);
                            return Task.CompletedTask;
                        });
        }

        public Task<bool> SyncGroups()
        {
            return Pull(nameof(SyncGroups),
                        s => s.LastSyncGroups,
                        (s, date) => s.LastSyncGroups = date,
                        async since =>
                        {
                            var response = await _groupApi.GetSyncPackageAsync(since);
                            // A failed or missing response becomes null. Pull then applies nothing
                            // and leaves LastSyncGroups unchanged.
                            return response != null && response.IsSuccess ? response.Data : null;
                        },
                        package =>
                        {
                            _groupService.Syncronize(package);
                            return Task.CompletedTask;
                        });
        }

        public Task<bool> SyncJobs()
        {
            return Pull(nameof(SyncJobs),
                        s => s.LastSyncJobs,
                        (s, date) => s.LastSyncJobs = date,
                        _jobApi.GetSyncPackageAsync,
                        async package =>
                        {
                            _jobService.SyncronizeJobs(package);
                            await _geofenceService.SyncGeofences(package);
                        });
        }

        public Task<bool> SyncTasks()
        {
            return Pull(nameof(SyncTasks),
                        s => s.LastSyncTasks,
                        (s, date) => s.LastSyncTasks = date,
                        _taskApi.GetSyncPackageAsync,
                        package =>
                        {
                            _taskService.SyncronizeTasks(package);
                            return Task.CompletedTask;
                        });
        }

        private async Task SyncAttestation()
        {
            // These are two independent pulls with separate sync times. Pull catches its own
            // errors, so a failed survey pull does not stop the question pull.
            await Pull(nameof(_attestationApi.GetSurveySyncPackage),
                       s => s.LastSyncAttestationSurveys,
                       (s, date) => s.LastSyncAttestationSurveys = date,
                       _attestationApi.GetSurveySyncPackage,
                       package => Task.FromResult(_attestationService.SynchronizeSurveys(package)));

            await Pull(nameof(_attestationApi.GetQuestionSyncPackage),
                       s => s.LastSyncAttestationQuestions,
                       (s, date) => s.LastSyncAttestationQuestions = date,
                       _attestationApi.GetQuestionSyncPackage,
                       package => Task.FromResult(_attestationService.SynchronizeQuestions(package)));
        }

        private Task<bool> SyncDefaultReminders()
        {
            // The defaults are kept as one whole list, so they are always pulled whole.
            return Pull(nameof(SyncDefaultReminders),
                        s => Settings.FullSyncDate,
                        (s, date) => s.LastSyncDefaultReminders = date,
                        _remindersApi.GetSyncPackage,
                        package =>
                        {
                            // Either list may be null, and Deletes is not read. For example, 2
                            // inserts and 1 update give a list of 3. _getUser() was non-null when
                            // Pull checked readiness just before.
                            var defaults = package.Inserts.EmptyIfNull().Concat(package.Updates.EmptyIfNull()).ToList();
                            _reminderDefaults.SetDefaults(_getUser().EmployeeId, defaults);
                            return Task.CompletedTask;
                        });
        }

        public Task<bool> SyncCustomers()
        {
            return _customerService.SyncCustomers();
        }

        public async Task<bool> SyncNewComments()
        {
            if (!IsReady())
            {
                return false;
            }

            return await _commentService.SyncNewComments();
        }

        /// <summary>
        /// Pulls the changes of one kind of data since its last sync, hands them to <paramref name="apply"/>
        /// and keeps the package's sync date as the new last sync.
        /// </summary>
        /// <returns>Whether anything changed.</returns>
        private async Task<bool> Pull<T>(string area,
                                         Func<Settings, DateTime> getLastSync,
                                         Action<Settings, DateTime> setLastSync,
                                         Func<DateTime, Task<SyncPackage<T>>> getPackage,
                                         Func<SyncPackage<T>, Task> apply)
        {
            // The package is applied before the sync date is saved. If apply throws, the last sync
            // time stays put and the same changes are fetched again next time.
            if (!IsReady())
            {
                return false;
            }

            try
            {
                var settings = _syncSettingsService.GetSettings();
                var package = await getPackage(getLastSync(settings));
                if (package == null)
                {
                    return false;
                }

                await apply(package);
                // The new start point is the server's SyncDate, so the range stays in the server's
                // clock whatever the device clock says.
                setLastSync(settings, package.SyncDate);
                await _syncSettingsService.SaveSettingsAsync(settings);
                // False also means not ready, a null package or an error, so a caller cannot tell
                // a failure from "no changes".
                return package.HasChanges;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"Synchronizer.{area}");
                _reportingService.HandledException(ex, $"Synchronizer.{area}");
                return false;
            }
        }

        #endregion

        #region Clock events

        public void PrePostClockEvents()
        {
            PublishSyncQueue(null);
        }

        public async Task<bool> SyncClockEvents()
        {
            var queued = PublishSyncQueue(null);
            // This runs before the readiness check, so it happens offline too.
            await _clockEventService.SetClockEventLocations();
            if (!IsReady())
            {
                return false;
            }

            var allSynced = await _clockEventSyncAdapter.Push(DateTime.UtcNow);
            if (allSynced)
            {
                // The last-posted date is stored only when every queued clock event was pushed.
                _keyValueStore.Set(Common.KeyValueStoreKeys.LastClockEventsPostedDateKey, DateTime.UtcNow);
            }
            // QueueCompleted is published only on full success; otherwise the package carries no
            // event type.
            var left = PublishSyncQueue(allSynced ? SyncQueueEventType.QueueCompleted : (SyncQueueEventType?)null);
            // The event fires when the queue got shorter, for example from 5 queued to 2 left. If
            // new events were recorded during the push, left can reach queued even though some
            // were sent, and then no event fires.
            if (left < queued)
            {
                ClockEventStateSynced?.Invoke(this, EventArgs.Empty);
            }
            return allSynced;
        }

        public async Task SyncClockEventsInProgress()
        {
            if (!IsReady())
            {
                return;
            }

            // The time clock reload and the event happen only when the adapter's pull reports
            // true.
            if (await _clockEventSyncAdapter.Pull(DateTime.UtcNow))
            {
                await _timeClock.ReloadAsync(ContextEventType.ClockEventSynced);
                ClockEventStateSynced?.Invoke(this, EventArgs.Empty);
            }
        }

        public void ResetSyncQueueEventState()
        {
            // This changes the current package in place and publishes nothing. Existing
            // subscribers are not told, but a later subscriber gets the package without its event
            // type.
            _syncQueueSubject.Value.EventType = null;
        }

        /// <returns>The number of clock events waiting.</returns>
        private int PublishSyncQueue(SyncQueueEventType? eventType)
        {
            // The BehaviorSubject keeps this package as its latest value for new subscribers. The
            // count returned is the size of the same list.
            var unsynced = _clockEventService.GetClockEventsUnsynced();
            _syncQueueSubject.OnNext(new SyncQueueEventPackage
            {
                ClockEvents = unsynced,
                EventType = eventType
            });
            return unsynced.Count;
        }

        #endregion

        /// <summary>
        /// A sync needs a signed-in user and a network.
        /// </summary>
        private bool IsReady()
        {
            // The user is fetched on every call, so a sign-out between sync steps is seen by the
            // next step.
            var user = _getUser();
            return user != null && user.IsAuthenticated && _networkStatus.GetInternetReachability();
        }
    }
}
