/*
 * Tracks the signed-in employee and their permissions, answers permission and visibility questions
 * against the user's restriction lists, and merges server employee data into the local store. The
 * constructor loads the stored employee with a non-empty password as the current user. LogInUser,
 * LogOutUser and the two sync handlers publish each change through the BehaviorSubject behind
 * CurrentUser and through the UserUpdated or EmployeePermissionsChanged events. The permission
 * checks chain from the action-only IsPermitted to the id-list overload, which filters by the ids
 * from GetAllRestrictedEmployeeIds. PushObjectSyncChanged and GetObjectSyncChanged share a
 * one-slot semaphore, so their API fetches run one at a time.
 */
using VelraNia.FeatureFlags;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.Services.Timesheets;
using VelraNia.Mobile.WebApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using VelraNia.Mobile.Interfaces;

namespace VelraNia.Mobile.Core.Employees
{
    public class EmployeeService : IEmployeeService, IPushObjectSyncChanged<int, int, Employee>
    {
        private readonly IDataAccess<Employee> _employeeDataAccess;
        private readonly IDataAccess<EmployeePermission> _employeePermissionDataAccess;
        private readonly IDataAccess<Group> _groupDataAccess;
        private readonly IEmployeeApi _employeeApi;
        private readonly IDomainMapper<Employee, EmployeeModel> _employeeDomainMapper;
        private readonly IDataAccess<CompanySettings> _companySettingsDataAccess;
        private readonly IDataAccess<CrewHistory> _crewHistoryDataAccess;
        private readonly INetworkStatus _networkStatus;
        private readonly IFeatureSet<Features> _featureSet;
        /// <summary>
        /// Replays the latest user to each new subscriber of CurrentUser; a null value means nobody
        /// is signed in.
        /// </summary>
        private readonly BehaviorSubject<Employee> _userSubject;
        /// <summary>
        /// Created with an initial and maximum count of 1, so it works as an async mutex around the
        /// single-employee API fetches.
        /// </summary>
        private readonly SemaphoreSlim _employeeApiSemaphore;
        
        public IObservable<Employee> CurrentUser => _userSubject;
        public Employee User { get; private set; }
        public EmployeePermission Permissions { get; private set; }
        public event CSEventHandler<IEmployeeService> EmployeePermissionsChanged;
        public event CSEventHandler<IEmployeeService> UserUpdated;
        /// <summary>
        /// True only when signed in, the restriction type is not Unrestricted, and at least one id
        /// list has entries (&amp;&amp; binds tighter than ||, so each null check pairs with its
        /// own Any). For example, Restricted with both lists empty gives false, so callers treat
        /// the user as unrestricted.
        /// </summary>
        public bool UserHasManagerEmployeeRestrictions => UserIsLoggedIn() && Permissions.RestrictionTypeEmployee != CSRestrictionType.Unrestricted && 
                                                          (Permissions.RestrictEmployeeIds != null && Permissions.RestrictEmployeeIds.Any() || Permissions.RestrictGroupIds != null && Permissions.RestrictGroupIds.Any());

        /// <summary>
        /// Any one of the view, crew-manage or kiosk-admin grants counts as manager access.
        /// </summary>
        public bool UserHasManagerPermissions =>
            UserIsLoggedIn() && (Permissions.ViewTimeSheets || Permissions.ViewSchedules || Permissions.ViewWhosWorking || Permissions.MobileCrewManage || EmployeePermission.KioskRoleAdmin.Equals(Permissions.KioskRole));
        

        public EmployeeService(IDataAccess<Employee> employeeDataAccess, IDataAccess<EmployeePermission> employeePermissionDataAccess, 
            IDataAccess<Group> groupDataAccess, IEmployeeApi employeeApi, IDomainMapper<Employee, EmployeeModel> employeeDomainMapper, 
            IDataAccess<CompanySettings> companySettingsDataAccess, IDataAccess<CrewHistory> crewHistoryDataAccess, 
            INetworkStatus networkStatus, IFeatureSet<Features> featureSet)
        {
            _employeeDataAccess = employeeDataAccess;
            _employeePermissionDataAccess = employeePermissionDataAccess;
            _employeeApi = employeeApi;
            _employeeDomainMapper = employeeDomainMapper;
            _groupDataAccess = groupDataAccess;
            _companySettingsDataAccess = companySettingsDataAccess;
            _crewHistoryDataAccess = crewHistoryDataAccess;
            _networkStatus = networkStatus;
            _featureSet = featureSet;

            // The stored password marks which local employee is the signed-in one, so the user
            // survives an app restart.
            var user = GetCurrentUser();
            _userSubject = new BehaviorSubject<Employee>(user);

            // If the stored user has no Permissions, LogInUser still sets User, but UserIsLoggedIn
            // stays false because it also needs Permissions.
            if (user != null)
            {
                LogInUser(user, user.Permissions);
            }

            _employeeApiSemaphore = new SemaphoreSlim(1, 1);
        }
        
        /// <summary>
        /// Returns false only when nobody is signed in or the API returns no model. It also returns
        /// true when the local record is missing or both options already match, without calling the
        /// API. The local store is written only after the server accepts the change.
        /// </summary>
        public async Task<bool> SaveEmailNotificationSettings(EmailNotificationType taggedOption, EmailNotificationType followedOption)
        {
            if (!UserIsLoggedIn())
            {
                return false;
            }

            var employee = _employeeDataAccess.Find(_ => _.EmployeeId == User.EmployeeId);
            if (employee != null && (employee.EmailNotificationFollowed != followedOption || employee.EmailNotificationTagged != taggedOption))
            {
                employee.EmailNotificationFollowed = followedOption;
                employee.EmailNotificationTagged = taggedOption;

                var employeeModel = _employeeDomainMapper.MapToModel(employee);
                var returnedModel = await _employeeApi.SaveEmailNotificationSettings(employeeModel);

                if (returnedModel == null)
                {
                    return false;
                }

                await SaveEmployeeAsync(employee);
            }

            return true;
        }

        public IEnumerable<Employee> GetEmployees()
        {
            return _employeeDataAccess.Get(_ => _.IsActive && _.DateDeleted == null);
        }

        /// <summary>
        /// The ids are hashed once, so each employee check is a constant-time lookup. Every stored
        /// employee is loaded and then filtered by id, active flag and deletion date.
        /// </summary>
        public Task<IEnumerable<Employee>> GetEmployeesAsync(IEnumerable<int> availableIds)
        {
            return Task.Run(() =>
            {
                var employeeIds = availableIds.ToHashSet();
                return _employeeDataAccess.Get().EmptyIfNull().Where(a => employeeIds.Contains(a.EmployeeId) && a.IsActive && !a.DateDeleted.HasValue);
            });
        }

        public Task<IEnumerable<CrewHistory>> GetAllCrewHistories()
        {
            return Task.Run(() => _crewHistoryDataAccess.Get().EmptyIfNull());
        }

        public Task DeleteCrewHistories(IEnumerable<CrewHistory> crewHistories)
        {
            return Task.Run(() => _crewHistoryDataAccess.DeleteAll(crewHistories));
        }

        /// <summary>
        /// Non-managers get nothing; managers without effective restrictions get every active
        /// employee. Otherwise the restricted id set decides, for example with ids {1,2} and
        /// employees 1, 2, 3: Restricted yields 1 and 2, Excluded yields 3.
        /// </summary>
        public async Task<IEnumerable<Employee>> GetManagedEmployeesAsync()
        {
            if (!UserIsLoggedIn())
            {
                return Enumerable.Empty<Employee>();
            }

            if(!UserHasManagerPermissions)
            {
                return Enumerable.Empty<Employee>();
            }

            var employees = _employeeDataAccess.Get(a => a.IsActive && a.DateDeleted == null);
            if(!UserHasManagerEmployeeRestrictions)
            {
                return employees;
            }

            if (Permissions.RestrictionTypeEmployee == CSRestrictionType.Unrestricted)
            {
                return employees;
            }

            var employeeIds = (await GetAllRestrictedEmployeeIds()).ToHashSet();
            switch (Permissions.RestrictionTypeEmployee)
            {
                case CSRestrictionType.Restricted:
                    return employees.Where(x => employeeIds.Contains(x.EmployeeId));
                case CSRestrictionType.Excluded:
                    return employees.Where(x => !employeeIds.Contains(x.EmployeeId));
                case CSRestrictionType.Unrestricted:
                default:
                        return employees;
            }
        }

        /// <summary>
        /// With a null or empty pin, every active kiosk user is returned; otherwise the pin must
        /// match exactly. Only employees whose Permissions give the admin or user kiosk role are
        /// kept, and employees without Permissions are dropped.
        /// </summary>
        public Task<IEnumerable<Employee>> GetKioskUsers(string pin = null)
        {
            return Task.Run(() =>
            {
                return (
                    string.IsNullOrEmpty(pin) ?
                        _employeeDataAccess.Get(_ => _.IsActive && _.DateDeleted == null) 
                        : _employeeDataAccess.Get(_ => _.IsActive && _.DateDeleted == null && _.KioskPin == pin)
                    )
                    .Where(a => a.Permissions != null && (a.Permissions.KioskRole == EmployeePermission.KioskRoleAdmin || a.Permissions.KioskRole == EmployeePermission.KioskRoleUser) );
            });
        }
        
        /// <summary>
        /// Reads Permissions directly, so a signed-in user is a precondition. Unlike
        /// GetManagedEmployeesAsync, it does not check for empty lists, so Restricted with no
        /// listed ids rejects every employee.
        /// </summary>
        public async Task<bool> IsKioskPermittedAsync(Employee employee)
        {
            if (Permissions.RestrictionTypeEmployee == CSRestrictionType.Unrestricted)
            {
                return true;
            }

            var employeeIds = (await GetAllRestrictedEmployeeIds()).ToHashSet();
            switch (Permissions.RestrictionTypeEmployee)
            {
                case CSRestrictionType.Restricted:
                    return employeeIds.Contains(employee.EmployeeId);
                    
                case CSRestrictionType.Excluded:
                    return !employeeIds.Contains(employee.EmployeeId);
                        
                case CSRestrictionType.Unrestricted:
                default:
                    return true;
            }
        }

        /// <summary>
        /// Filters by RestrictGroupIds only, ignoring RestrictEmployeeIds. For example, a
        /// Restricted user limited only by employee ids has a null group list, which becomes an
        /// empty set, so no groups are returned; under Excluded, all groups are returned.
        /// </summary>
        public Task<IEnumerable<Group>> GetManagedGroupsAsync()
        {
            return Task.Run(() =>
            {
                if (!UserIsLoggedIn())
                {
                    return new List<Group>();
                }

                if (UserHasManagerPermissions)
                {
                    var groups = _groupDataAccess.Get();

                    if(UserHasManagerEmployeeRestrictions)
                    {
                        switch (Permissions.RestrictionTypeEmployee)
                        {
                            case CSRestrictionType.Restricted:
                                var restrictGroupIdHashSetGrant = Permissions.RestrictGroupIds.EmptyIfNull().ToHashSet();
                                return groups.Where(a => restrictGroupIdHashSetGrant.Contains(a.GroupId)).ToList();
                            case CSRestrictionType.Excluded:
                                var restrictGroupIdHashSetDeny = Permissions.RestrictGroupIds.EmptyIfNull().ToHashSet();
                                return groups.Where(a => !restrictGroupIdHashSetDeny.Contains(a.GroupId)).ToList();
                            case CSRestrictionType.Unrestricted:
                            default:
                                return groups.ToList();
                        }
                    }

                    // Reached when the manager has no effective restrictions; the groups are
                    // returned as fetched.
                    return groups;
                }
                
                return new List<Group>();
            });
        }
        
        public Task<Employee> GetEmployeeAsync(int employeeId)
        {
            return Task.Run(() => _employeeDataAccess.Find(_ => _.EmployeeId == employeeId));
        }
        
        /// <summary>
        /// Upserts by EmployeeId and passes back whatever integer the data access call returns.
        /// </summary>
        public Task<int> SaveEmployeeAsync(Employee employee)
        {
            return Task.Run(() =>
                _employeeDataAccess.Find(_ => _.EmployeeId == employee.EmployeeId) != null
                    ? _employeeDataAccess.Update(employee)
                    : _employeeDataAccess.Insert(employee)
            );
        }

        /// <summary>
        /// An unknown id does nothing.
        /// </summary>
        public Task DeleteEmployee(int employeeId)
        {
            return Task.Run(() =>
            {
                var employee = _employeeDataAccess.Find(_ => _.EmployeeId == employeeId);

                if (employee != null)
                {
                    _employeeDataAccess.Delete(employee);
                }
            });
        }

        /// <summary>
        /// For the user's own record, View and View_Schedule are always allowed, and Edit is
        /// allowed by EditOwnTime before falling back to the general check. Other actions, other
        /// employees, and calls with no user (the nullable comparison is then false) go to the list
        /// overload.
        /// </summary>
        public async Task<bool> IsPermitted(int actionType, int employeeId)
        {
            if (employeeId == User?.EmployeeId)
            {
                switch (actionType)
                {
                    case CSPermittedActionType.Edit:
                        return Permissions.EditOwnTime || await IsPermitted(actionType, new List<int> { employeeId });
                    case CSPermittedActionType.View:
                    case CSPermittedActionType.View_Schedule:
                        return true;
                }
            }
            return await IsPermitted(actionType, new List<int> {employeeId});
        }

        /// <summary>
        /// The action grant is checked first. Then, for example with a restricted set {4,5} and ids
        /// [4,6]: Restricted fails because 6 is missing, and Excluded fails because 4 is present.
        /// An empty id list passes both, since All is true and Any is false.
        /// </summary>
        public async Task<bool> IsPermitted(int actionType, List<int> employeeIds)
        {
            if (await IsPermitted(actionType))
            {
                if (UserHasManagerEmployeeRestrictions)
                {
                    var hashedIds = (await GetAllRestrictedEmployeeIds()).ToHashSet();
                    if (Permissions.RestrictionTypeEmployee == CSRestrictionType.Restricted)
                    {
                        return employeeIds.All(a => hashedIds.Contains(a));
                    }

                    if (Permissions.RestrictionTypeEmployee == CSRestrictionType.Excluded)
                    {
                        return !employeeIds.Any(a => hashedIds.Contains(a));
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// If nobody is signed in, this first logs in the first employee with a non-null password
        /// (unlike GetCurrentUser, this also accepts an empty one). An unknown action type throws
        /// inside Task.Run, so the exception surfaces when the task is awaited.
        /// </summary>
        public Task<bool> IsPermitted(int actionType)
        {
            return Task.Run(() =>
            {
                if (!UserIsLoggedIn())
                {
                    var employee = _employeeDataAccess.Find(_ => _.Password != null);
                    if (employee == null || employee.Permissions == null)
                    {
                        return false;
                    }
                    LogInUser(employee, employee.Permissions);
                }

                switch (actionType)
                {
                    case CSPermittedActionType.View:
                        return Permissions.ViewTimeSheets;

                    case CSPermittedActionType.Edit:
                        return Permissions.EditTimeSheets;

                    case CSPermittedActionType.View_Schedule:
                        return Permissions.ViewSchedules;

                    case CSPermittedActionType.Edit_Schedule:
                        return Permissions.EditSchedules;

                    case CSPermittedActionType.EditNotes:
                        // Note editing is never granted through this path;
                        // GetTimeSheetAccessForEmp grants it separately from EditOwnTimeNotes.
                        return false;

                    case CSPermittedActionType.ViewWhosWorking:
                        return Permissions.ViewWhosWorking;

                    case CSPermittedActionType.MobileCrewManage:
                        return Permissions.MobileCrewManage;
                        
                    default:
                        throw new InvalidCastException($"Unknown CSPermittedActionType: {actionType}");
                }
            });
        }

        /// <summary>
        /// Attaches the permission to the employee object and sets both properties before
        /// notifying, so event handlers and subscribers see the new user already in place.
        /// </summary>
        public void LogInUser(Employee employee, EmployeePermission permission)
        {
            employee.Permissions = permission;
            User = employee;
            Permissions = permission;
            UserUpdated?.Invoke(this);

            _userSubject.OnNext(employee);
        }

        /// <summary>
        /// Clears both properties, so UserIsLoggedIn is false when handlers run.
        /// </summary>
        public void LogOutUser()
        {
            User = null;
            Permissions = null;
            UserUpdated?.Invoke(this);

            _userSubject.OnNext(null);
        }

        /// <summary>
        /// Returns at once and reloads the user on the thread pool, leaving Permissions untouched.
        /// Because the caller does not await it, this reload can finish after a following
        /// OnEmployeePermissionSynced.
        /// </summary>
        public void OnEmployeesSynced(object sender, EventArgs args)
        {
            Task.Run(() =>
            {
                User = GetCurrentUser();
                UserUpdated?.Invoke(this);
                _userSubject.OnNext(User);

            });
        }

        /// <summary>
        /// Dereferences User, so it requires a signed-in employee. It replaces the permissions on
        /// both the service and the user object, then republishes the same user.
        /// </summary>
        public void OnEmployeePermissionSynced(object sender, EmployeePermissionsSyncedEventArgs args)
        {
            Permissions = args.Permissions;
            User.Permissions = Permissions;
            EmployeePermissionsChanged?.Invoke(this);

            _userSubject.OnNext(User);
        }

        /// <summary>
        /// Yields null when nobody is signed in; otherwise it looks up the settings by the user's
        /// company id.
        /// </summary>
        public Task<CompanySettings> GetCompanySettings()
        {
            return Task.Run(() =>
            {
                if (!UserIsLoggedIn())
                {
                    return null;
                }

                return _companySettingsDataAccess.Find(_ => _.CompanyId == User.CompanyId);
            });
        }

        /// <summary>
        /// Builds flags from the edit check and the user's own-notes grant, and falls back to View
        /// when neither applies. For example, edit allowed on one's own timesheet with
        /// EditOwnTimeNotes gives Edit plus EditNotes, without View.
        /// </summary>
        public async Task<TimesheetsAccessControl> GetTimeSheetAccessForEmp(int employeeId)
        {
            var flags = TimesheetsAccessControl.None;
            
            if (await IsPermitted(CSPermittedActionType.Edit, employeeId))
            {
                flags |= TimesheetsAccessControl.Edit;
            }
            
            if (User.EmployeeId == employeeId && Permissions.EditOwnTimeNotes)
            {
                flags |= TimesheetsAccessControl.EditNotes;
            }

            if (flags == TimesheetsAccessControl.None)
            {
                return TimesheetsAccessControl.View;
            }

            return flags;
        }

        /// <summary>
        /// Inserts and updates are mapped and written together in one InsertOrReplaceAll call, and
        /// deletes follow afterwards. Items that map to null are skipped. User.EmployeeId is read,
        /// so a signed-in user is expected.
        /// </summary>
        public void SynchronizeEmployees(SyncPackage<EmployeeModel> package)
        {
            if (package == null)
            {
                return;
            }

            var saveEmployees = new List<Employee>();

            if (!package.Inserts.IsNullOrEmpty())
            {
                foreach (var insert in package?.Inserts)
                {
                    var employee = _employeeDomainMapper.MapToEntity(insert);
                    if (employee != null)
                    {
                        // Only the current user's record keeps the password. This lets
                        // GetCurrentUser keep finding that user after a sync, while every other
                        // synced employee carries none.
                        employee.Password = employee.EmployeeId == User.EmployeeId ? User.Password : null;
                        saveEmployees.Add(employee);
                    }
                }
            }

            if (!package.Updates.IsNullOrEmpty())
            {
                foreach (var update in package?.Updates)
                {
                    var employee = _employeeDomainMapper.MapToEntity(update);
                    if (employee != null)
                    {
                        employee.Password = employee.EmployeeId == User.EmployeeId ? User.Password : null;
                        saveEmployees.Add(employee);
                    }
                }
            }

            if (!saveEmployees.IsNullOrEmpty())
            {
                _employeeDataAccess.InsertOrReplaceAll(saveEmployees);
            }

            // delete any employees that are no longer associated with company
            if (!package.Deletes.IsNullOrEmpty())
            {
                // The signed-in employee is never deleted by a sync, so their record and stored
                // password stay in place.
                var deleteEmployees = package.Deletes.Where(x => x.EmployeeId != User.EmployeeId)
                    .Select(delete => _employeeDomainMapper.MapToEntity(delete)).EmptyIfNull().ToList();
                if (!deleteEmployees.IsNullOrEmpty())
                {
                    _employeeDataAccess.DeleteAll(deleteEmployees);
                }
            }
        }

        /// <summary>
        /// A null permission returns 0 without touching the store; otherwise it returns the store's
        /// InsertOrReplace result.
        /// </summary>
        public int SaveEmployeePermission(EmployeePermission employeePermission)
        {
            if (employeePermission == null)
            {
                return 0;
            }

            return _employeePermissionDataAccess.InsertOrReplace(employeePermission);
        }
        
        /// <summary>
        /// Unions the direct employee ids with every member of the restricted groups. For example,
        /// employees [1,2] plus group 10 with members [2,3] gives {1,2,3}. Yields an empty set when
        /// nobody is signed in.
        /// </summary>
        private Task<IEnumerable<int>> GetAllRestrictedEmployeeIds()
        {
            return Task.Run(() =>
            {
                if (!UserIsLoggedIn())
                {
                    return Enumerable.Empty<int>();
                }

                var employeeIds = new HashSet<int>();
                if (Permissions.RestrictEmployeeIds != null)
                {
                    employeeIds = Permissions.RestrictEmployeeIds.ToHashSet();
                }

                if (Permissions.RestrictGroupIds != null)
                {
                    var restrictedGroupIdHash = Permissions.RestrictGroupIds.ToHashSet();
                    var restrictedEmployeeIds = _groupDataAccess.Get().Where(a => restrictedGroupIdHash.Contains(a.GroupId)).SelectMany(a => a.EmployeeIds)
                        .Where(a => !employeeIds.Contains(a));
                    employeeIds.UnionWith(restrictedEmployeeIds);
                }

                return employeeIds;
            });
        }

        /// <summary>
        /// Both halves are needed, because LogInUser can set User with null permissions.
        /// </summary>
        private bool UserIsLoggedIn()
        {
            return User != null && Permissions != null;
        }

        /// <summary>
        /// Returns the first stored employee with a non-empty password; the sync paths keep a
        /// password only on the signed-in user.
        /// </summary>
        private Employee GetCurrentUser()
        {
            return _employeeDataAccess.Find(_ => _.Password != null && _.Password != "");
        }

        /// <summary>
        /// Returns false without any store change when offline or when the real-time feature is
        /// off. When the server returns a model, the record is stored with the password kept only
        /// for the current user, and the user-facing events are raised if it is that user. When the
        /// server returns no model, the local record is marked RecordUpdated so a later
        /// GetObjectSyncChanged refetches it.
        /// </summary>
        public async Task<bool> PushObjectSyncChanged(int employeeId)
        {
            var returnValue = false;
            var localEmployee = _employeeDataAccess.Find(_ => _.EmployeeId == employeeId);
            var isConnected = _networkStatus.GetInternetReachability();

            if (!isConnected)
            {
                return returnValue;
            }

            if (!_featureSet.IsEnabled(Features.EmployeeRealTimeSync))
            {
                return returnValue;
            }

            try
            {
                await _employeeApiSemaphore.WaitAsync();
                var employeeModel = await _employeeApi.GetEmployeeAsync(employeeId);
                
                if (employeeModel != null)
                {
                    var returnedEmployee = _employeeDomainMapper.MapToEntity(employeeModel);
                    // User is dereferenced here, so a signed-in user is required once the server
                    // returns a model.
                    var userEmployeeId = User.EmployeeId;
                    returnedEmployee.Password = returnedEmployee.EmployeeId == userEmployeeId ? User.Password : null;
                    _employeeDataAccess.InsertOrReplaceAll(new List<Employee> { returnedEmployee });

                    if (returnedEmployee.EmployeeId == userEmployeeId)
                    {
                        OnEmployeesSynced(null, null);
                        OnEmployeePermissionSynced(null, new EmployeePermissionsSyncedEventArgs(returnedEmployee.Permissions));
                    }

                    returnValue = true;
                }
                else
                {
                    if (localEmployee != null)
                    {
                        localEmployee.RecordUpdated = true;
                        _employeeDataAccess.Update(localEmployee);
                    }
                }
            }
            finally
            {
                _employeeApiSemaphore.ReleaseSafe();
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the local record unless it is marked RecordUpdated. A marked record needs
        /// network access and the feature flag, or null is returned. The refreshed record keeps the
        /// local password and is written with Update, then read back so the caller gets the stored
        /// form.
        /// </summary>
        public async Task<Employee> GetObjectSyncChanged(int employeeId)
        {
            var loggedInEmployee = await GetEmployeeAsync(employeeId);
            if (loggedInEmployee == null)
            {
                return null;
            }

            if (!loggedInEmployee.RecordUpdated)
            {
                return loggedInEmployee;
            }

            if (!_networkStatus.GetInternetReachability() ||
                !_featureSet.IsEnabled(Features.EmployeeRealTimeSync))
            {
                return null;
            }

            try
            {
                await _employeeApiSemaphore.WaitAsync();

                var employeeModel = await _employeeApi.GetEmployeeAsync(loggedInEmployee.EmployeeId);
                if (employeeModel == null)
                {
                    return null;
                }

                var returnedEmployee = _employeeDomainMapper.MapToEntity(employeeModel);
                returnedEmployee.Password = loggedInEmployee.Password;

                _employeeDataAccess.Update(returnedEmployee);

                loggedInEmployee = await GetEmployeeAsync(employeeId);
            }
            finally
            {
                _employeeApiSemaphore.ReleaseSafe();
            }

            return loggedInEmployee;
        }
    }
}
