/*
 * Keeps the local task-code store in step with the server and answers task-list queries from it.
 * Single tasks are fetched from the task API only when the network is reachable. Fetched tasks are
 * mapped to entities and written back through MergeLastUsedForTasks, so the locally kept LastUsed
 * value survives a server overwrite. The query methods first narrow tasks by the job's task
 * restriction, then by each task's employee restriction through PermissionSetInclusion, and
 * finally order them by the sorting setting and pick the "recent" subset. RecordUpdated marks
 * local rows that failed to refresh so the sync-changed methods fetch them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.AppSettings;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Jobs;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Services.Synchronization;
using VelraNia.Mobile.Services.Tasks;
using VelraNia.Mobile.WebApi;

namespace VelraNia.Mobile.Core.Tasks
{
	public class TaskService : ITaskService, IPushObjectSyncChanged<int, int, TaskCode>
	{
		private readonly IDataAccess<TaskCode> _taskCodeDataAccess;
		private readonly IDataAccess<LastUsedEmployeeItem> _lastUsedEmployeeItemDataAccess;
		private readonly IDataAccess<Group> _groupDataAccess;
		private readonly IDomainMapper<TaskCode, TaskModel> _taskCodeDomainMapper;
		private readonly ISettingsService _settingsService;
		private readonly IJobService _jobService;
		private readonly ITaskApi _taskApi;
		private readonly INetworkStatus _networkStatus;
		private readonly IReportingService _reportingService;
		/// <summary>
		/// Count of one, so only one of the GetTaskAsync calls made by the two sync-changed methods
		/// runs at a time; RequestTaskFromServer does not take it.
		/// </summary>
		private readonly SemaphoreSlim _taskApiSemaphore;

		public TaskService(
			IDataAccess<TaskCode> taskCodeDataAccess,
			IDataAccess<LastUsedEmployeeItem> lastUsedEmployeeItemDataAccess,
			IDataAccess<Group> groupDataAccess,
			IDomainMapper<TaskCode, TaskModel> taskCodeDomainMapper,
			ISettingsService settingsService,
			IJobService jobService,
			ITaskApi taskApi,
			INetworkStatus networkStatus,
			IReportingService reportingService)
		{
			_taskCodeDataAccess = taskCodeDataAccess;
			_lastUsedEmployeeItemDataAccess = lastUsedEmployeeItemDataAccess;
			_groupDataAccess = groupDataAccess;
			_taskCodeDomainMapper = taskCodeDomainMapper;
			_settingsService = settingsService;
			_jobService = jobService;
			_taskApi = taskApi;
			_networkStatus = networkStatus;
			_reportingService = reportingService;
			_taskApiSemaphore = new SemaphoreSlim(1, 1);
		}

		public TaskCode GetTaskById(int taskId)
		{
			return _taskCodeDataAccess.Find(_ => _.TaskId == taskId);
		}

		public bool SaveTask(TaskCode taskCode)
		{
			// True when the store reports at least one inserted row.
			return _taskCodeDataAccess.Insert(taskCode) > 0;
		}

		/// <summary>
		/// Falls back to the local copy when offline, when the server returns null, or when
		/// anything throws; exceptions are reported and swallowed rather than rethrown.
		/// </summary>
		public async Task<TaskCode> RequestTaskFromServer(int taskId)
		{
			TaskCode localTask = null;
			try
			{
				localTask = GetTaskById(taskId);
				if (!_networkStatus.GetInternetReachability()) return localTask;
				var serverTask = await _taskApi.GetTaskAsync(taskId);

				if (serverTask == null) return localTask;

				var task = _taskCodeDomainMapper.MapToEntity(serverTask);
				if (localTask != null)
				{
					// LastUsed is a local value; without copying it the mapped server entity would
					// replace it.
					task.LastUsed = localTask.LastUsed;
				}
				_taskCodeDataAccess.Update(task);
				return task;
			}
			catch (Exception ex)
			{
				_reportingService.HandledException(ex);
				return localTask;
			}
		}

		public void SyncronizeTasks(SyncPackage<TaskModel> package)
		{
			if (package == null)
			{
				return;
			}

			// Snapshot of TaskId to LastUsed, taken once before any writes so inserts and updates
			// merge from the same state; duplicate TaskIds in the store would make ToDictionary
			// throw.
			var lastUsedDictionary = _taskCodeDataAccess
				.GetBase(_ => _.LastUsed != null)
				.ToDictionary(a => a.TaskId, a => a.LastUsed);

			if (!package.Inserts.IsNullOrEmpty())
			{
				var tastCodes = MergeLastUsedForTasks(lastUsedDictionary, package.Inserts);
				_taskCodeDataAccess.InsertAll(tastCodes);
			}
			if (!package.Updates.IsNullOrEmpty())
			{
				var tastCodes = MergeLastUsedForTasks(lastUsedDictionary, package.Updates);
				_taskCodeDataAccess.UpdateAll(tastCodes);
			}
			if (!package.Deletes.IsNullOrEmpty())
			{
				// Deleted rows need no LastUsed, so they are mapped without merging.
				var tastCodes = package.Deletes.Select(a=>_taskCodeDomainMapper.MapToEntity(a)).ToList();
				_taskCodeDataAccess.DeleteAll(tastCodes);
			}
		}

		public IEnumerable<TaskCode> GetTasks()
		{
			return _taskCodeDataAccess.Get();
		}

		public Task<List<TaskCode>> GetTasksAsync()
		{
			// Runs the synchronous store read on the thread pool.
			return Task.Run(() => GetTasks().ToList());
		}

		public async Task<(IEnumerable<TaskCode> SortedTasks, IEnumerable<TaskCode> RecentTasks)>
			GetSortedTasksForEmployeeAndJob(int currentEmployeeId, Job job, int[] employeeIdList, EmployeeJobInclusion employeeJobInclusion)
		{
			// A null employee list skips both employee and job filtering and sorts every stored
			// task.
			var sortedTasks = SortTasks(
				employeeIdList == null ?
					GetTasks() :
					await GetTasksAvailableForJobAndEmployees(job, employeeIdList, employeeJobInclusion)
			);

			var recentItems = _settingsService.SortingSetting.RecentItems;
			// A RecentItems value of zero turns recents off, so the second element is empty.
			if (recentItems == 0) return (sortedTasks, Enumerable.Empty<TaskCode>()); //disabled setting

			var lastUsedEmployeeItems = _lastUsedEmployeeItemDataAccess.Get(_ => _.EmployeeId == currentEmployeeId && _.EntityType == "task");
			// Newest first, cut to RecentItems ids; only this employee's "task" usage records
			// count.
			var recentIds = lastUsedEmployeeItems.OrderByDescending(a => a.LastUsedDate).Select(a => a.EntityId).Take(recentItems).ToList();
			var recentIdHashSet = recentIds.ToHashSet();

			// Keeps only recent tasks that survived filtering, ordered by recency; e.g. recentIds
			// [7, 3] and sorted tasks containing 3 and 7 give [7, 3].
			var recentTasks = sortedTasks.Where(a => recentIdHashSet.Contains(a.TaskId)).OrderBy(a => recentIds.IndexOf(a.TaskId)).ToList();

			return (sortedTasks, recentTasks);
		}

		public Task<(IEnumerable<TaskCode> SortedTasks, IEnumerable<TaskCode> RecentTasks)>
			GetSortedTasksForEmployeeAndJob(int currentEmployeeId, Job job, int[] employeeIdList)
		{
			// Defaults to Intersection, unlike the two-argument
			// GetTasksAvailableForJobAndEmployees, which defaults to Union.
			return GetSortedTasksForEmployeeAndJob(currentEmployeeId, job, employeeIdList, EmployeeJobInclusion.Intersection);
		}

		public Task<(IEnumerable<TaskCode> SortedTasks, IEnumerable<TaskCode> RecentTasks)>
			GetSortedTasksForEmployeeAndJob(int currentEmployeeId, Job job)
		{
			// With a single id, Intersection and Union give the same result.
			return GetSortedTasksForEmployeeAndJob(currentEmployeeId, job, new[] { currentEmployeeId });
		}

		/// <summary>
		/// Gets the available tasks for 1 job with sorting.
		/// </summary>
		/// <param name="jobId">The job identifier.</param>
		/// <returns>Tuple of two enumerables 1-sorted Tasks 2-RecentTasks</returns>
		public async Task<(IEnumerable<TaskCode> SortedTasks, IEnumerable<TaskCode> RecentTasks)>
			GetSortedTasksAvailableForJob(int jobId)
		{
			// The method is async without an await, so it completes synchronously.
			var tasksAvailable = GetTasksAvailableForJob(jobId);

			return ApplySortingToTasks(tasksAvailable);
		}

		public (IEnumerable<TaskCode> SortedTasks, IEnumerable<TaskCode> RecentTasks)
			ApplySortingToTasks(IEnumerable<TaskCode> tasks)
		{
			// sort tasks based on user sorting settings
			var sorted = SortTasks(tasks);

			// determine which are "recent" tasks based on user sorting settings
			var noOfRecentItems = _settingsService.SortingSetting.RecentItems;
			// Recency comes from each task's LastUsed rather than per-employee records; null
			// LastUsed sorts last, and a RecentItems of zero yields none.
			var recentTasks = tasks.OrderByDescending(_ => _.LastUsed).Take(noOfRecentItems);

			return (sorted, recentTasks);
		}

		/// <summary>
		/// Gets the tasks.
		/// </summary>
		/// <param name="job">The job.</param>
		/// <returns>IEnumerable of Tasks</returns>
		/// <exception cref="System.InvalidCastException"></exception>
		public IEnumerable<TaskCode> GetTasksAvailableForJob(Job job)
		{
			// A null job gives an empty list, unlike the employee methods, where a null job means
			// all tasks.
			if (job == null)
			{
				return new List<TaskCode>();
			}

			// Any restriction value other than the three handled ones throws.
			switch (job.RestrictionTypeTask)
			{
				// no restriction
				case CSRestrictionType.None:
					return _taskCodeDataAccess.Get().ToList();

				// listed groups
				case CSRestrictionType.ListedGroups:
					return _taskCodeDataAccess.Get(_ => job.RestrictedTaskIds.Contains(_.TaskId)).ToList();

				// not listed groups
				case CSRestrictionType.NotListedGroups:
					return _taskCodeDataAccess.Get(_ => job.RestrictedTaskIds.Contains(_.TaskId) == false).ToList();

				default:
					throw new InvalidCastException($"Cannot determine type of {job.RestrictionTypeTask} in GetTasksAvailableForJob");
			}
		}

		public IEnumerable<TaskCode> GetTasksAvailableForJob(int jobId)
		{
			var job = _jobService.GetJob(jobId);
			// If GetJob returns null, the overload above returns an empty list.
			return GetTasksAvailableForJob(job);
		}

		/// <summary>
		/// Filters like GetTasksAvailableForJobAndEmployees but stops early: it returns null as
		/// soon as more than count tasks pass. For example, count 2 with three accessible tasks
		/// drops to -1 on the third and returns null.
		/// </summary>
		public async Task<IEnumerable<TaskCode>> EmployeesHaveAccessToXTasks(Job job, int[] employeeIdList, int count, EmployeeJobInclusion employeeJobInclusion = EmployeeJobInclusion.Intersection)
		{
			var taskList = job == null ?
				GetTasks() :
				GetTasksAvailableForJob(job);

			// GroupId to member EmployeeIds, built once per call and shared by every task in the
			// loop.
			var groupDictionary = _groupDataAccess.Get().ToDictionary(a => a.GroupId, a => a.EmployeeIds);
			var returnTasks = new List<TaskCode>();

			foreach (var t in taskList)
			{
				if (CSRestrictionType.None.Equals(t.RestrictionTypeEmployee))
				{
					returnTasks.Add(t);
					count--;
					if (count < 0)
					{
						return null;
					}
					continue;
				}

				// The permission set is all members of the task's restricted groups plus its
				// directly listed employees; e.g. group 10 with [1, 2] and employee 5 gives {1, 2,
				// 5}.
				var restrictedGroupIdHashSet = t.RestrictedGroupIds.ToHashSet();
				var permissionSet = groupDictionary
					.Where(a => restrictedGroupIdHashSet.Contains(a.Key))
					.SelectMany(a => a.Value)
					.Concat(t.RestrictedEmployeeIds)
					.Distinct()
					.ToHashSet();

				// Restriction values other than these two add nothing and leave count unchanged.
				switch (t.RestrictionTypeEmployee)
				{
					case CSRestrictionType.ListedGroups:
						if (PermissionSetInclusion(permissionSet, employeeIdList, employeeJobInclusion))
						{
							returnTasks.Add(t);
							count--;
						}
						break;
					case CSRestrictionType.NotListedGroups:
						if (!PermissionSetInclusion(permissionSet, employeeIdList, employeeJobInclusion))
						{
							returnTasks.Add(t);
							count--;
						}
						break;
				}
				if (count < 0)
				{
					return null;
				}
			}

			return returnTasks;
		}

		public async Task<IEnumerable<TaskCode>> GetTasksAvailableForJobAndEmployees(Job job, int[] employeeIdList,
			EmployeeJobInclusion employeeJobInclusion)
		{
			// Without a job every stored task is considered; otherwise the job's task restriction
			// applies first.
			var taskList = job == null ? GetTasks() : GetTasksAvailableForJob(job);

			var returnList = new List<TaskCode>();

			var groupDictionary = _groupDataAccess.Get().ToDictionary(a => a.GroupId, a => a.EmployeeIds);

			foreach (var t in taskList)
			{
				// If no restriction, return the task
				if (CSRestrictionType.None.Equals(t.RestrictionTypeEmployee))
				{
					returnList.Add(t);
					continue;
				}

				var restrictedGroupIdHashSet = t.RestrictedGroupIds.ToHashSet();
				var permissionSet = groupDictionary
					.Where(a => restrictedGroupIdHashSet.Contains(a.Key))
					.SelectMany(a => a.Value)
					.Concat(t.RestrictedEmployeeIds)
					.Distinct()
					.ToHashSet();

				// ListedGroups keeps the task when the employees pass the inclusion test;
				// NotListedGroups keeps it when they fail.
				switch (t.RestrictionTypeEmployee)
				{
					// listed groups
					case CSRestrictionType.ListedGroups:
						if (PermissionSetInclusion(permissionSet, employeeIdList, employeeJobInclusion))
						{
							returnList.Add(t);
						}
						break;

					// not listed groups
					case CSRestrictionType.NotListedGroups:
						if (!PermissionSetInclusion(permissionSet, employeeIdList, employeeJobInclusion))
						{
							returnList.Add(t);
						}
						break;
				}
			}
			return returnList; ;
		}

		public Task<IEnumerable<TaskCode>> GetTasksAvailableForJobAndEmployees(Job job, int[] employeeIdList)
		{
			return GetTasksAvailableForJobAndEmployees(job, employeeIdList, EmployeeJobInclusion.Union);
		}

		public Task<IEnumerable<TaskCode>> GetTasksAvailableForJobAndEmployee(int employeeId, Job job)
		{
			return GetTasksAvailableForJobAndEmployees(job, new[] { employeeId });
		}

		public Task<IEnumerable<TaskCode>> GetTasksAvailableForJobAndEmployee(int employeeId, int jobId)
		{
			var job = _jobService.GetJob(jobId);
			return GetTasksAvailableForJobAndEmployee(employeeId, job);
		}

		#region Private Methods

		/// <summary>
		/// Iterator, so mapping and the LastUsed merge only run as the consumer enumerates, and
		/// each enumeration maps fresh entities. Tasks absent from the dictionary get a null
		/// LastUsed.
		/// </summary>
		private IEnumerable<TaskCode> MergeLastUsedForTasks(Dictionary<int, DateTime?> lastUsedDictionary, IEnumerable<TaskModel> incoming)
		{
			var tastCodes = incoming.Select(a => _taskCodeDomainMapper.MapToEntity(a));
			// Replacing a null dictionary lets TryGetValue run without a null check.
			if (lastUsedDictionary.IsNullOrEmpty())
			{
				lastUsedDictionary = new Dictionary<int, DateTime?>();
			}
			foreach (var task in tastCodes)
			{
				task.LastUsed = lastUsedDictionary.TryGetValue(task.TaskId, out var lastUsed) ?
					lastUsed : null;
				yield return task;
			}
		}

		/// <summary>
		/// A null id list always passes. Intersection needs every id in the set, so an empty array
		/// passes; Union needs at least one, so an empty array fails. With set {1, 2, 5} and ids
		/// [1, 3], Intersection fails and Union passes.
		/// </summary>
		private bool PermissionSetInclusion(HashSet<int> permissionSet, int[] employeeIds, EmployeeJobInclusion employeeJobInclusion)
		{
			if (employeeIds == null) return true;
			if (EmployeeJobInclusion.Intersection.Equals(employeeJobInclusion))
			{
				return !employeeIds.Any(a => !permissionSet.Contains(a));
			}
			return employeeIds.Any(a => permissionSet.Contains(a));
		}

		/// <summary>
		/// Materialises the result; an unrecognised sorting type falls back to ascending NameTrim.
		/// </summary>
		private IEnumerable<TaskCode> SortTasks(IEnumerable<TaskCode> taskList)
		{
			switch (_settingsService.SortingSetting.SortingType)
			{
				case SortingType.NameAlphabetical:
					return taskList.OrderBy(_ => _.NameTrim).ToList();
				case SortingType.NameIsReverseAlphabetical:
					return taskList.OrderByDescending(_ => _.NameTrim).ToList();
				case SortingType.CodeAlphabetical:
					return taskList.OrderBy(_ => _.CodeTrim).ToList();
				case SortingType.CodeIsReverseAlphabetical:
					return taskList.OrderByDescending(_ => _.CodeTrim).ToList();
				default:
					return taskList.OrderBy(_ => _.NameTrim).ToList();
			}
		}

		#endregion

		#region Sync

		public async Task<bool> PushObjectSyncChanged(int taskId)
		{
			//first, check to see if we have it locally.
			var localTask = _taskCodeDataAccess.Find(_ => _.TaskId == taskId);
			// A stored, non-zero, unflagged task is treated as current and the method returns
			// false without calling the server.
			if (localTask != null && !localTask.TaskId.Equals(default(int))
				&& !localTask.RecordUpdated) return default;
			// Offline: the local row is flagged so a later sync fetches it again.
			if (!_networkStatus.GetInternetReachability())
			{
				if (localTask != null)
				{
					localTask.RecordUpdated = true;
					_taskCodeDataAccess.Update(localTask);
				}
				return default;
			}
			try
			{
				//get task from web service
				TaskModel taskModel;
				// Released in finally so a failing call cannot block later callers.
				await _taskApiSemaphore.WaitAsync();
				try
				{
					taskModel = await _taskApi.GetTaskAsync(taskId);
				}
				finally
				{
					_taskApiSemaphore.ReleaseSafe();
				}

				var result = false;
				// A usable server task needs a positive TaskId; a null DateDeleted means it is
				// kept (update or insert), otherwise it is removed locally.
				if (taskModel != null && taskModel.TaskId > 0)
				{
					var isActive = taskModel.DateDeleted == null;
					// Limited to this task, so only its own LastUsed is carried over.
					var lastUsedDictionary = _taskCodeDataAccess
						.GetBase(_ => _.LastUsed != null && _.TaskId == taskId)
						.ToDictionary(a => a.TaskId, a => a.LastUsed);
					var tastCodes = MergeLastUsedForTasks(lastUsedDictionary, new List<TaskModel> { taskModel });
					if (isActive)
					{
						if (localTask != null)
						{
							_taskCodeDataAccess.UpdateAll(tastCodes);
						}
						else
						{
							_taskCodeDataAccess.InsertAll(tastCodes);
						}
					}
					else
					{
						_taskCodeDataAccess.DeleteAll(tastCodes);
					}
					result = true;
				}
				else if (localTask != null)
				{
					localTask.RecordUpdated = true;
					_taskCodeDataAccess.Update(localTask);
				}
				return result;
			}
			catch (Exception)
			{
				// The row is flagged for a retry before the exception is rethrown to the caller.
				if (localTask != null)
				{
					localTask.RecordUpdated = true;
					_taskCodeDataAccess.Update(localTask);
				}
				throw;
			}
		}

		public async Task<TaskCode> GetObjectSyncChanged(int taskId)
		{
			var localTask = GetTaskById(taskId);
			// The server is asked only when the task is missing, has a non-positive id, or is
			// flagged; otherwise the stored row is returned unchanged.
			if (localTask == null || localTask.TaskId <= 0
				|| localTask.RecordUpdated)
			{
				// Offline, the stored row is returned as is, which may be null or stale.
				if (_networkStatus.GetInternetReachability())
				{
					TaskModel taskModel;
					await _taskApiSemaphore.WaitAsync();
					try
					{
						taskModel = await _taskApi.GetTaskAsync(taskId);
					}
					finally
					{
						_taskApiSemaphore.ReleaseSafe();
					}

					// A null server response returns null even when a local copy exists.
					if (taskModel == null)
					{
						return null;
					}

					if (taskModel.DateDeleted == null)
					{
						var lastUsedDictionary = _taskCodeDataAccess
							.GetBase(_ => _.LastUsed != null && _.TaskId == taskId)
							.ToDictionary(a => a.TaskId, a => a.LastUsed);
						var tastCodes = MergeLastUsedForTasks(lastUsedDictionary, new List<TaskModel> { taskModel });
						if (localTask != null) _taskCodeDataAccess.UpdateAll(tastCodes);
						else _taskCodeDataAccess.InsertAll(tastCodes);
						// Re-reads the store so the caller gets the row as saved.
						localTask = GetTaskById(taskId);
					}
					else
					{
						var lastUsedDictionary = _taskCodeDataAccess
							.GetBase(_ => _.LastUsed != null && _.TaskId == taskId)
							.ToDictionary(a => a.TaskId, a => a.LastUsed);
						var tastCodes = MergeLastUsedForTasks(lastUsedDictionary, new List<TaskModel> { taskModel });
						_taskCodeDataAccess.DeleteAll(tastCodes);
						// A server-side deletion removes the local row, and the method returns
						// null.
						localTask = null;
					}
				}
			}
			return localTask;
		}

		#endregion
	}
}
