/*
 * Declares task-code lookup, local saving, server requests and sync. It also declares the task
 * lists offered for a job, optionally filtered to employees and split into sorted and recent
 * sequences. The GetSortedTasksForEmployeeAndJob overloads drop trailing arguments from the full
 * four-parameter form: first the inclusion setting, then the employee list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.Jobs;

namespace VelraNia.Mobile.Services.Tasks
{
    public interface ITaskService
    {
        TaskCode GetTaskById(int id);
        Task<TaskCode> RequestTaskFromServer(int taskId);
        bool SaveTask(TaskCode tc);
        void SyncronizeTasks(SyncPackage<TaskModel> package);
        Task<bool> PushObjectSyncChanged(int taskId);
        Task<List<TaskCode>> GetTasksAsync();
        IEnumerable<TaskCode> GetTasks();
        /// <summary>
        /// Returns SortedTasks and RecentTasks together in one tuple, so a single await yields
        /// both.
        /// </summary>
        Task<(IEnumerable<TaskCode> SortedTasks, IEnumerable<TaskCode> RecentTasks)> GetSortedTasksForEmployeeAndJob(
            int currentEmployeeId, Job job, int[] employeeIdList, EmployeeJobInclusion employeeJobInclusion);
        Task<(IEnumerable<TaskCode> SortedTasks, IEnumerable<TaskCode> RecentTasks)> GetSortedTasksForEmployeeAndJob(
            int currentEmployeeId, Job job, int[] employeeIdList);
        Task<(IEnumerable<TaskCode> SortedTasks, IEnumerable<TaskCode> RecentTasks)> GetSortedTasksForEmployeeAndJob(
            int currentEmployeeId, Job job);
        Task<(IEnumerable<TaskCode> SortedTasks, IEnumerable<TaskCode> RecentTasks)> GetSortedTasksAvailableForJob(int jobId);
        (IEnumerable<TaskCode> SortedTasks, IEnumerable<TaskCode> RecentTasks) ApplySortingToTasks(IEnumerable<TaskCode> tasks);
        /// <summary>
        /// Available-task lookups come in synchronous forms that take a Job or its id, and
        /// asynchronous forms that also take employees.
        /// </summary>
        IEnumerable<TaskCode> GetTasksAvailableForJob(Job job);
        IEnumerable<TaskCode> GetTasksAvailableForJob(int jobId);
        /// <summary>
        /// As with the job counterpart in IJobService, employeeJobInclusion defaults to All when
        /// omitted.
        /// </summary>
        Task<IEnumerable<TaskCode>> EmployeesHaveAccessToXTasks(Job job, int[] employeeIdList, int count, EmployeeJobInclusion employeeJobInclusion = EmployeeJobInclusion.All);
        Task<IEnumerable<TaskCode>> GetTasksAvailableForJobAndEmployees(Job job, int[] employeeIdList,
            EmployeeJobInclusion employeeJobInclusion);
        Task<IEnumerable<TaskCode>> GetTasksAvailableForJobAndEmployees(Job job, int[] employeeIdList);
        Task<IEnumerable<TaskCode>> GetTasksAvailableForJobAndEmployee(int employeeId, Job job);
        Task<IEnumerable<TaskCode>> GetTasksAvailableForJobAndEmployee(int employeeId, int jobId);
    }
}
