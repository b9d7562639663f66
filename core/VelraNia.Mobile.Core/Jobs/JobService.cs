using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Geofencing;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.AppSettings;
using VelraNia.Mobile.Services.Customers;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Employees;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.WebApi;

namespace VelraNia.Mobile.Core.Jobs
{
    /// <summary>
    /// Reads and writes jobs locally and against the job API. Server calls return false or the
    /// local copy when offline or on error, instead of throwing.
    /// </summary>
    public class JobService : IJobService
    {
        private const string OnlyOneJobKey = "OnlyOneJob_";

        private readonly IDataAccess<Job> _jobDataAccess;
        private readonly IDataAccess<Group> _groupDataAccess;
        private readonly IDataAccess<Employee> _employeeDataAccess;
        private readonly IDataAccess<Geofence> _geofenceDataAccess;
        private readonly IDataAccess<LastUsedEmployeeItem> _lastUsedEmployeeItemDataAccess;
        private readonly IDataAccess<JobAttachment> _jobAttachmentDataAccess;
        private readonly IDataAccess<Customer> _customerDataAccess;
        private readonly IDataAccess<TaskCode> _taskCodeDataAccess;
        private readonly IDomainMapper<Job, JobModel> _jobDomainMapper;
        private readonly IJobApi _jobApi;
        private readonly INetworkStatus _networkStatus;
        private readonly ISettingsService _settingsService;
        private readonly IReportingService _reportingService;
        private readonly IKeyValueStore _keyValueStore;
        private readonly ICustomerService _customerService;
        private readonly IEmployeeService _employeeService;
        /// <summary>
        /// Capacity 1 allows only one GetJobAsync call at a time, shared by RequestJobFromServer
        /// and PushObjectSyncChanged.
        /// </summary>
        private readonly SemaphoreSlim _jobApiSemaphore;

        public JobService(IDataAccess<Job> jobDataAccess, IDataAccess<Group> groupDataAccess, IDataAccess<Employee> employeeDataAccess,
            IDataAccess<Geofence> geofenceDataAccess, IDataAccess<LastUsedEmployeeItem> lastUsedEmployeeItemDataAccess,
            IDataAccess<JobAttachment> jobAttachmentDataAccess, IDataAccess<Customer> customerDataAccess, IDataAccess<TaskCode> taskCodeDataAccess,
            IDomainMapper<Job, JobModel> jobDomainMapper, IJobApi jobApi, INetworkStatus networkStatus, ISettingsService settingsService,
            IReportingService reportingService, IKeyValueStore keyValueStore, ICustomerService customerService, IEmployeeService employeeService)
        {
            _jobDataAccess = jobDataAccess;
            _groupDataAccess = groupDataAccess;
            _employeeDataAccess = employeeDataAccess;
            _geofenceDataAccess = geofenceDataAccess;
            _lastUsedEmployeeItemDataAccess = lastUsedEmployeeItemDataAccess;
            _jobAttachmentDataAccess = jobAttachmentDataAccess;
            _customerDataAccess = customerDataAccess;
            _taskCodeDataAccess = taskCodeDataAccess;
            _jobDomainMapper = jobDomainMapper;
            _jobApi = jobApi;
            _networkStatus = networkStatus;
            _settingsService = settingsService;
            _reportingService = reportingService;
            _keyValueStore = keyValueStore;
            _customerService = customerService;
            _employeeService = employeeService;
            _jobApiSemaphore = new SemaphoreSlim(1, 1);
        }

        #region Jobs

        public Job GetJob(int jobId)
        {
            return _jobDataAccess.Find(_ => _.JobId == jobId);
        }

        public Task<IEnumerable<Job>> GetBaseJob()
        {
            return Task.Run(() => _jobDataAccess.GetBase().EmptyIfNull());
        }

        public Task<IEnumerable<Job>> GetAllJobsAsync()
        {
            return Task.Run(() => _jobDataAccess.Get(_ => _.IsActive && _.DateDeleted == null).EmptyIfNull());
        }

        public IEnumerable<Attachment> GetJobAttachments(int jobId)
        {
            return _jobAttachmentDataAccess.Get(_ => _.JobId == jobId).EmptyIfNull()
                .Where(a => a.Attachment != null)
                .Select(a => a.Attachment)
                .ToList();
        }

        public Geofence GetJobGeofence(string identifier)
        {
            return _geofenceDataAccess.Find(_ => _.Identifier == identifier);
        }

        public void SaveJob(Job job)
        {
            // Upsert keyed by JobId: update when a local row exists, otherwise insert.
            if (_jobDataAccess.Find(_ => _.JobId == job.JobId) != null)
            {
                _jobDataAccess.Update(job);
            }
            else
            {
                _jobDataAccess.Insert(job);
            }
        }

        public async Task<bool> SaveJobInServer(Job job)
        {
            if (!_networkStatus.GetInternetReachability())
            {
                return false;
            }

            try
            {
                var model = _jobDomainMapper.MapToModel(job);
                // A JobId of 0 or less marks a job the server has not assigned yet, so it is added
                // instead of updated.
                var savedModel = job.JobId > 0 ? await _jobApi.UpdateJobAsync(model) : await _jobApi.AddJobAsync(model);
                if (savedModel == null)
                {
                    return false;
                }

                var savedJob = _jobDomainMapper.MapToEntity(savedModel);
                // The mapper never sets LastUsed, so the local value is carried over before
                // saving.
                savedJob.LastUsed = job.LastUsed;
                SaveJob(savedJob);
                // The caller's job gets the server-assigned id. For example, a new job with JobId
                // 0 comes back with the id the server returned.
                job.JobId = savedJob.JobId;
                return true;
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                return false;
            }
        }

        public async Task<bool> UpdateJobStage(Job job)
        {
            if (!_networkStatus.GetInternetReachability())
            {
                return false;
            }

            try
            {
                var savedModel = await _jobApi.UpdateStage(_jobDomainMapper.MapToModel(job));
                if (savedModel == null)
                {
                    return false;
                }

                // Only the stage call's success is checked. The local job is saved as passed in,
                // not from savedModel.
                SaveJob(job);
                return true;
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                return false;
            }
        }

        public bool FillCustomer(Job job)
        {
            if (job == null)
            {
                return false;
            }

            // The local customer id is tried first, then the server id. A match by server id also
            // records its local id on the job, and a miss sets it to null.
            var customer = job.LocalCustomerId.HasValue ? _customerService.GetCustomerByLocalId(job.LocalCustomerId.Value) : null;
            if (customer == null && job.CustomerId.HasValue)
            {
                customer = _customerService.GetCustomerByServerId(job.CustomerId.Value);
                job.LocalCustomerId = customer?.Id;
            }

            job.Customer = customer;
            return customer != null;
        }

        public async Task<Job> RequestJobFromServer(int jobId)
        {
            Job localJob = null;
            try
            {
                localJob = GetJob(jobId);
                // Offline, a null server response, or an exception all return the local job, which
                // may be null.
                if (!_networkStatus.GetInternetReachability()) return localJob;

                JobModel serverJob;
                await _jobApiSemaphore.WaitAsync();
                try
                {
                    serverJob = await _jobApi.GetJobAsync(jobId);
                }
                finally
                {
                    _jobApiSemaphore.ReleaseSafe();
                }

                if (serverJob == null) return localJob;

                var job = _jobDomainMapper.MapToEntity(serverJob);
                job.LastUsed = localJob?.LastUsed;
                SaveJob(job);
                return job;
            }
            catch (Exception ex)
            {
                _reportingService.HandledException(ex);
                return localJob;
            }
        }

        /// <summary>
        /// Returns true and starts a server request only when the job is not stored locally.
        /// Otherwise task is already completed.
        /// </summary>
        public bool ShouldRequestJobIfNotExists(int jobId, out Task task)
        {
            if (GetJob(jobId) != null)
            {
                task = Task.CompletedTask;
                return false;
            }

            task = RequestJobFromServer(jobId);
            return true;
        }

        public void SyncronizeJobs(SyncPackage<JobModel> syncPackage)
        {
            if (syncPackage == null)
            {
                return;
            }

            // Server models carry no LastUsed, so local values are captured before syncing and put
            // back onto inserts and updates.
            var lastUsedDictionary = _jobDataAccess
                .GetBase(_ => _.LastUsed != null)
                .ToDictionary(a => a.JobId, a => a.LastUsed);

            if (!syncPackage.Inserts.IsNullOrEmpty())
            {
                _jobDataAccess.InsertAll(MergeLastUsedForJobs(lastUsedDictionary, syncPackage.Inserts).ToList());
            }
            if (!syncPackage.Updates.IsNullOrEmpty())
            {
                _jobDataAccess.UpdateAll(MergeLastUsedForJobs(lastUsedDictionary, syncPackage.Updates).ToList());
            }
            if (!syncPackage.Deletes.IsNullOrEmpty())
            {
                // Deletes are mapped to entities and handed to the data access as they are,
                // without a LastUsed merge.
                _jobDataAccess.DeleteAll(syncPackage.Deletes.Select(a => _jobDomainMapper.MapToEntity(a)).ToList());
            }
        }

        #endregion

        #region Employee access

        public async Task<bool> EmployeeHasAccess(int employeeId, int jobId)
        {
            var job = GetJob(jobId);
            if (job == null)
            {
                return false;
            }

            // A single employee, so the inclusion mode makes no difference here.
            return PermissionSetInclusion(job, GetGroupDictionary(), new[] { employeeId }, EmployeeJobInclusion.All);
        }

        public async Task<IEnumerable<Employee>> EmployeesHaveAccessToJob(IEnumerable<Employee> employeeList, int jobId)
        {
            var job = GetJob(jobId);
            if (job == null)
            {
                return Enumerable.Empty<Employee>();
            }

            var groupDictionary = GetGroupDictionary();
            return employeeList.EmptyIfNull()
                .Where(a => PermissionSetInclusion(job, groupDictionary, new[] { a.EmployeeId }, EmployeeJobInclusion.All))
                .ToList();
        }

        public Task<IEnumerable<Job>> GetJobsForEmployee(int employeeId)
        {
            return GetJobsForEmployees(new[] { employeeId });
        }

        public Task<IEnumerable<Job>> GetJobsForEmployees(int[] employeeIdList, EmployeeJobInclusion employeeJobInclusion = EmployeeJobInclusion.All)
        {
            return Task.Run(() =>
            {
                var groupDictionary = GetGroupDictionary();
                return _jobDataAccess.Get(_ => _.IsActive && _.DateDeleted == null).EmptyIfNull()
                    .Where(a => PermissionSetInclusion(a, groupDictionary, employeeIdList, employeeJobInclusion))
                    .ToList()
                    .AsEnumerable();
            });
        }

        public async Task<IEnumerable<Job>> EmployeesHaveAccessToXJobs(int[] employeeIdList, int count, EmployeeJobInclusion employeeJobInclusion = EmployeeJobInclusion.All)
        {
            var jobs = (await GetJobsForEmployees(employeeIdList, employeeJobInclusion)).ToList();
            // Returns null, not a truncated list, when the employee has more than count jobs. With
            // count 1, zero or one job returns the list and two return null.
            return jobs.Count > count ? null : jobs;
        }

        public async Task<string> CheckEmployeeJobPermissions(int[] selectedEmployeeIds, int[] selectedGroupIds, int selectedJobId)
        {
            var employeeIds = selectedEmployeeIds.EmptyIfNull().ToHashSet();
            if (!selectedGroupIds.IsNullOrEmpty())
            {
                var groupIds = selectedGroupIds.ToHashSet();
                // Members of the selected groups are added to the directly selected employees, and
                // the hash set removes duplicates.
                employeeIds.UnionWith(_groupDataAccess.Get().EmptyIfNull().Where(a => groupIds.Contains(a.GroupId)).SelectMany(a => a.EmployeeIds));
            }

            // Only active, undeleted employees are checked, so selected ids without such an
            // employee are ignored.
            var employees = _employeeDataAccess.Get(_ => _.IsActive && _.DateDeleted == null).EmptyIfNull()
                .Where(a => employeeIds.Contains(a.EmployeeId))
                .ToList();
            var permittedIds = (await EmployeesHaveAccessToJob(employees, selectedJobId)).Select(a => a.EmployeeId).ToHashSet();
            var names = employees.Where(a => !permittedIds.Contains(a.EmployeeId)).Select(a => a.FullName).ToList();

            // Lists employees without access as "A, B. ", or an empty string when all have access.
            return names.Count == 0 ? string.Empty : string.Join(", ", names) + ". ";
        }

        #endregion

        #region Recent and sorted jobs

        public async Task<Job> GetLastUsedJobForEmployee(int employeeId)
        {
            var lastUsed = _lastUsedEmployeeItemDataAccess
                .Get(_ => _.EmployeeId == employeeId && _.EntityType == LastUsedEmployeeItem.TypeJob).EmptyIfNull()
                .OrderByDescending(a => a.LastUsedDate)
                .FirstOrDefault();

            return lastUsed == null ? null : GetJob(lastUsed.EntityId);
        }

        public Task<(IEnumerable<Job> SortedJobs, IEnumerable<Job> RecentJobs)> GetSortedJobsForEmployee(int employeeId)
        {
            return GetSortedJobsForEmployees(employeeId, new[] { employeeId });
        }

        public Task<(IEnumerable<Job> SortedJobs, IEnumerable<Job> RecentJobs)> GetSortedJobsForEmployees(int currentEmployeeId, int[] employeeIdList)
        {
            return GetSortedJobsForEmployees(currentEmployeeId, employeeIdList, EmployeeJobInclusion.All);
        }

        public async Task<(IEnumerable<Job> SortedJobs, IEnumerable<Job> RecentJobs)> GetSortedJobsForEmployees(int currentEmployeeId, int[] employeeIdList,
            EmployeeJobInclusion employeeJobInclusion)
        {
            var sortedJobs = SortJobs(await GetJobsForEmployees(employeeIdList, employeeJobInclusion));

            var recentItems = _settingsService.SortingSetting.RecentItems;
            // A RecentItems setting of 0 turns off the recent list.
            if (recentItems == 0) return (sortedJobs, Enumerable.Empty<Job>());

            var recentIds = _lastUsedEmployeeItemDataAccess
                .Get(_ => _.EmployeeId == currentEmployeeId && _.EntityType == LastUsedEmployeeItem.TypeJob).EmptyIfNull()
                .OrderByDescending(a => a.LastUsedDate)
                .Select(a => a.EntityId)
                .Take(recentItems)
                .ToList();
            // The most recent ids are taken first and then filtered to accessible jobs, so fewer
            // than RecentItems can come back. For example, with 3 recent ids where one job is not
            // accessible, 2 jobs return, newest first.
            var recentJobs = sortedJobs.Where(a => recentIds.Contains(a.JobId)).OrderBy(a => recentIds.IndexOf(a.JobId)).ToList();

            return (sortedJobs, recentJobs);
        }

        public void UpdateJobAndTaskLastUsedForEmployee(int employeeId, Job job, TaskCode task)
        {
            // Job and task share one timestamp so both record the same use time.
            var now = DateTime.UtcNow;
            if (job != null)
            {
                SetLastUsed(employeeId, job.JobId, LastUsedEmployeeItem.TypeJob, now);
                job.LastUsed = now;
                _jobDataAccess.Update(job);
            }

            if (task != null)
            {
                SetLastUsed(employeeId, task.TaskId, LastUsedEmployeeItem.TypeTask, now);
                task.LastUsed = now;
                _taskCodeDataAccess.Update(task);
            }
        }

        public async Task SetOnlyOneJob(int employeeId)
        {
            // EmployeesHaveAccessToXJobs returns null for more than one job, so the key is removed
            // both for no job and for several jobs.
            var jobs = await EmployeesHaveAccessToXJobs(new[] { employeeId }, 1);
            var onlyJob = jobs?.FirstOrDefault();
            if (onlyJob == null)
            {
                _keyValueStore.Remove(OnlyOneJobKey + employeeId);
            }
            else
            {
                _keyValueStore.Set(OnlyOneJobKey + employeeId, onlyJob.JobId);
            }
        }

        public Task<Job> GetOnlyOneJob(int employeeId)
        {
            return Task.Run(() =>
            {
                var jobId = _keyValueStore.GetInt(OnlyOneJobKey + employeeId);
                // A stored id of 0 is treated as no single job.
                return jobId == 0 ? null : GetJob(jobId);
            });
        }

        public async Task<IEnumerable<(Job job, double distanceKm)>> GetNearbyJobsForEmployee(int employeeId, double lat, double lon, double maxDistanceInKm, int maxTake)
        {
            var jobs = await GetJobsForEmployee(employeeId);
            // Jobs without a geofence are skipped. The rest are filtered to maxDistanceInKm,
            // nearest first, and capped at maxTake.
            return jobs
                .Where(a => a.Geofence != null)
                .Select(a => (job: a, distanceKm: Haversine.CalculateDistanceKm(lat, lon, a.Geofence.Latitude, a.Geofence.Longitude)))
                .Where(a => a.distanceKm <= maxDistanceInKm)
                .OrderBy(a => a.distanceKm)
                .Take(maxTake)
                .ToList();
        }

        #endregion

        #region Sync

        public async Task<bool> PushObjectSyncChanged(int jobId)
        {
            var localJob = GetJob(jobId);
            if (!_networkStatus.GetInternetReachability())
            {
                // When offline, the job is flagged RecordUpdated so the change can be picked up
                // later, and false is returned.
                if (localJob != null)
                {
                    localJob.RecordUpdated = true;
                    _jobDataAccess.Update(localJob);
                }
                return false;
            }

            JobModel jobModel;
            await _jobApiSemaphore.WaitAsync();
            try
            {
                jobModel = await _jobApi.GetJobAsync(jobId);
            }
            finally
            {
                _jobApiSemaphore.ReleaseSafe();
            }

            if (jobModel == null)
            {
                return false;
            }

            var job = _jobDomainMapper.MapToEntity(jobModel);
            job.LastUsed = localJob?.LastUsed;
            // A job the server reports as deleted is removed locally instead of saved.
            if (job.DateDeleted != null)
            {
                if (localJob != null)
                {
                    _jobDataAccess.Delete(localJob);
                }
            }
            else
            {
                SaveJob(job);
            }

            return true;
        }

        #endregion

        #region Private Methods

        private Dictionary<int, List<int>> GetGroupDictionary()
        {
            return _groupDataAccess.Get().EmptyIfNull().ToDictionary(a => a.GroupId, a => a.EmployeeIds);
        }

        private static bool PermissionSetInclusion(Job job, Dictionary<int, List<int>> groupDictionary, int[] employeeIds, EmployeeJobInclusion employeeJobInclusion)
        {
            // Unrestricted jobs, or a null employee list, allow access.
            if (job.RestrictionTypeEmployee == CSRestrictionType.None || employeeIds == null)
            {
                return true;
            }

            // The permission set is the members of the job's groups plus its listed employees.
            // Group ids not in the dictionary add nothing.
            var permissionSet = job.RestrictedGroupIds.EmptyIfNull()
                .SelectMany(a => groupDictionary.TryGetValue(a, out var ids) ? ids : new List<int>())
                .Concat(job.RestrictedEmployeeIds.EmptyIfNull())
                .ToHashSet();

            // Restricted treats the set as an allow-list. Any other restriction type treats it as
            // a deny-list.
            Func<int, bool> hasAccess = job.RestrictionTypeEmployee == CSRestrictionType.Restricted
                ? a => permissionSet.Contains(a)
                : a => !permissionSet.Contains(a);

            // Union: one of the employees has access; All and Intersection: each of them has
            return EmployeeJobInclusion.Union.Equals(employeeJobInclusion)
                ? employeeIds.Any(hasAccess)
                : employeeIds.All(hasAccess);
        }

        /// <summary>
        /// An unrecognized sorting type falls back to name ascending.
        /// </summary>
        private IEnumerable<Job> SortJobs(IEnumerable<Job> jobs)
        {
            switch (_settingsService.SortingSetting.SortingType)
            {
                case SortingType.NameIsReverseAlphabetical:
                    return jobs.OrderByDescending(_ => _.NameTrim).ToList();
                case SortingType.CodeAlphabetical:
                    return jobs.OrderBy(_ => _.JobNumberTrim).ToList();
                case SortingType.CodeIsReverseAlphabetical:
                    return jobs.OrderByDescending(_ => _.JobNumberTrim).ToList();
                default:
                    return jobs.OrderBy(_ => _.NameTrim).ToList();
            }
        }

        /// <summary>
        /// Lazy: mapping and merging run when the caller enumerates. Jobs with no local LastUsed
        /// get null.
        /// </summary>
        private IEnumerable<Job> MergeLastUsedForJobs(Dictionary<int, DateTime?> lastUsedDictionary, IEnumerable<JobModel> incoming)
        {
            foreach (var job in incoming.Select(a => _jobDomainMapper.MapToEntity(a)))
            {
                job.LastUsed = lastUsedDictionary.TryGetValue(job.JobId, out var lastUsed) ? lastUsed : null;
                yield return job;
            }
        }

        private void SetLastUsed(int employeeId, int entityId, string entityType, DateTime lastUsedDate)
        {
            // One last-used row per employee, entity id and entity type. Later uses update its
            // date instead of adding rows.
            var item = _lastUsedEmployeeItemDataAccess.Find(_ => _.EmployeeId == employeeId && _.EntityId == entityId && _.EntityType == entityType);
            if (item == null)
            {
                _lastUsedEmployeeItemDataAccess.Insert(new LastUsedEmployeeItem { EmployeeId = employeeId, EntityId = entityId, EntityType = entityType, LastUsedDate = lastUsedDate });
            }
            else
            {
                item.LastUsedDate = lastUsedDate;
                _lastUsedEmployeeItemDataAccess.Update(item);
            }
        }

        #endregion
    }
}
