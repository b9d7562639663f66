/*
 * Does the local work around sign-in and sign-out for the authenticator. The signup checks decide
 * whether a company account may log in at all. FinalizeLogin resets the local database, sets the
 * credential headers, and saves the employee, permissions and settings. It then runs a full sync
 * plus an in-progress clock-event sync, reloads the time clock and flags notification state.
 * PurgeData undoes that session state on logout. FinalizeLogin and PurgeData are explicit
 * interface implementations, reachable only through IAuthenticatorSupport, and both drop and
 * recreate every table, discarding all locally stored rows.
 */
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services;
using VelraNia.Mobile.Services.Authentication;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Reminders;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.TimeTracking;
using VelraNia.Mobile.WebApi;
using System;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Core.Authentication
{
    public class AuthenticatorSupport : IAuthenticatorSupport
    {
        /// <summary>
        /// 2 * 3600 * 1000 = 7,200,000, passed as the second argument to SyncAll during login.
        /// </summary>
        private const int TwoHoursInMilliseconds = 2 * 3600 * 1000;
        private readonly IWebApi _webApi;
        private readonly IAuthApi _authApi;
        private readonly ISynchronizer _synchronizer;
        private readonly IEmployeeService _employeeService;
        private readonly ITimeClock _timeClock;
        private readonly IVelraNiaDatabase _velraNiaDatabase;
        private readonly IReportingService _reportingService;
        private readonly IDomainMapper<Employee, EmployeeModel> _employeeDomainMapper;
        private readonly IDomainMapper<EmployeePermission, EmployeePermissionModel> _employeePermissionDomainMapper;
        private readonly ICommentService _commentService;
        private readonly IKeyValueStore _keyValueStore;
        private readonly ISyncSettingsService _syncSettingsService;
        private readonly ILocalizedStrings _localizedStrings;
        private readonly IReminderDefaults _reminderDefaults;
        private readonly INotificationRegistry _notificationRegistry;     

        public AuthenticatorSupport(IWebApi webApi, IAuthApi authApi, 
            ISynchronizer sync, IEmployeeService employeeService, ITimeClock timeClock,
            IVelraNiaDatabase database, IReportingService reporting, 
            IDomainMapper<Employee, EmployeeModel> empMapper, 
            IDomainMapper<EmployeePermission, EmployeePermissionModel> permMapper, ICommentService commentService,
            ISyncSettingsService syncSettingsService, IKeyValueStore keyValueStore, ILocalizedStrings localizedStrings,
            IReminderDefaults reminderDefaults, INotificationRegistry notificationRegistry)
        {
            _webApi = webApi;
            _authApi = authApi;
            _synchronizer = sync;
            _employeeService = employeeService;
            _timeClock = timeClock;
            _velraNiaDatabase = database;
            _reportingService = reporting;
            _employeeDomainMapper = empMapper;
            _employeePermissionDomainMapper = permMapper;
            _commentService = commentService;
            _syncSettingsService = syncSettingsService;
            _keyValueStore = keyValueStore;
            _localizedStrings = localizedStrings;
            _reminderDefaults = reminderDefaults;
            _notificationRegistry = notificationRegistry;
        }

        /// <summary>
        /// Returns true for a null model, for any non-company role, and for a company whose
        /// IsSignupComplete is not false. For example, a company model with IsSignupComplete false
        /// gives false.
        /// </summary>
        public bool IsCompanySignupComplete(EmployeeModel employeeModel)
        {
            return !(employeeModel != null && employeeModel.Role == EmployeeModel.RoleEnum.Company && employeeModel.IsSignupComplete == false);
        }

        /// <summary>
        /// Null and non-company models return true without a network call. For a company, the
        /// credential headers are set first so GetCompanySettings is made as that user, and only
        /// SignupStep exactly 100 passes. On failure the headers are reset to empty strings; on
        /// success they stay set.
        /// </summary>
        public async Task<bool> CheckSignupStepStatus(EmployeeModel employeeModel)
        {
            if (employeeModel != null && employeeModel.Role == EmployeeModel.RoleEnum.Company)
            {
                _webApi.RequestHeaders.AddOrReplaceUserHeaders(employeeModel.Email, employeeModel.Password);
                var companySettings = await _authApi.GetCompanySettings();
                if (companySettings == null || companySettings.SignupStep != 100)
                {
                    _webApi.RequestHeaders.AddOrReplaceUserHeaders(string.Empty, string.Empty);
                    return false;
                }
            }

            return true;
        }

        async Task<(Employee Employee, string ErrorMessage)> IAuthenticatorSupport.FinalizeLogin(EmployeeModel empModel)
        {
            // The authenticator treats a non-null message as failure, so a null model ends the
            // login with this text.
            if (empModel == null)
            {
                return (null, _localizedStrings.GetStringFromResource("TheEmailOrPasswordProvidedIsIncorrectPleaseTryAgain"));
            }

            // The whole login sequence runs inside Task.Run; an exception thrown inside propagates
            // to the caller's catch.
            return await Task.Run(async () =>
            {
                _reportingService.Event("Login");

                // Tables are recreated before anything is saved, so no rows from a previous
                // session survive into the new one.
                _velraNiaDatabase.DropAllTables();
                _velraNiaDatabase.CreateAllTables();

                // Headers must be in place before the sync calls below, which go through the same
                // web API.
                _webApi.RequestHeaders.AddOrReplaceUserHeaders(empModel.Email, empModel.Password);

                Employee employee = _employeeDomainMapper.MapToEntity(empModel);
                EmployeePermission permissions = _employeePermissionDomainMapper.MapToEntity(empModel.Permissions);

                await _employeeService.SaveEmployeeAsync(employee);
                _employeeService.SaveEmployeePermission(permissions);
                _employeeService.LogInUser(employee, permissions);

                // Permissions are attached to the returned employee after being saved and logged
                // in separately.
                employee.Permissions = permissions;

                var settings = new Settings()
                {
                    EmployeeId = empModel.EmployeeId
                };
                await _syncSettingsService.SaveSettingsAsync(settings);

                // Uses the default SyncMode value; the sync must finish before the time clock
                // reload so the reload sees downloaded data.
                await _synchronizer.SyncAll(default(SyncMode), TwoHoursInMilliseconds);

                // A clock event could have been saved remotely that is in progress
                // We need to download that record at this point.
                await _synchronizer.SyncClockEventsInProgress();

                // Reloading after both syncs lets the time clock pick up an in-progress clock
                // event fetched from the server.
                await _timeClock.ReloadAsync(ContextEventType.Login);

                _reminderDefaults.EstablishDefaultsForEmployee(empModel.EmployeeId);

                // See if there are notifications to show
                var employeeId = empModel.EmployeeId;
                // The last-sync time is stored per employee, but the result goes under one shared
                // key, HasNewNotification.
                var syncKey = $"NotificationLastSync:{employeeId}";
                var lastSync = _keyValueStore.GetDateTime(syncKey);
                var hasNew = await _commentService.HasNewNotifications(lastSync);
                _keyValueStore.Set("HasNewNotification", hasNew);
                // Set true on every successful login; PurgeData sets it back to false.
                _keyValueStore.Set("need_employee_sync", true);

                return (employee, (string)null);
            });
        }

        /// <summary>
        /// Notifications are unregistered first; the credential headers are removed only after the
        /// database reset and the logout reload of the time clock.
        /// </summary>
        async Task IAuthenticatorSupport.PurgeData()
        {
            await _notificationRegistry.Unregister();
            _employeeService.LogOutUser();
            _velraNiaDatabase.DropAllTables();
            _velraNiaDatabase.CreateAllTables();
            await _timeClock.ReloadAsync(ContextEventType.Logout);
            _webApi.RequestHeaders.RemoveUserHeaders();
            _keyValueStore.Set("need_employee_sync", false);
        }
    }
}
