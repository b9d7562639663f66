/*
 * Declares the job operations the app relies on. These cover reading jobs singly or per employee,
 * checking which employees may use a job, and ranking jobs for pickers. They also cover finding
 * jobs near a coordinate and moving jobs between local storage and the server. Some members return
 * tasks and others return results directly, so callers await only the asynchronous ones.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Services.Jobs
{
    public interface IJobService
    {
        Task<bool> EmployeeHasAccess(int employeeId, int jobId);
        Task<IEnumerable<Employee>> EmployeesHaveAccessToJob(IEnumerable<Employee> employeeList, int jobId);
        Task<IEnumerable<Job>> GetAllJobsAsync();
        Job GetJob(int jobId);
        IEnumerable<Attachment> GetJobAttachments(int jobId);
        Geofence GetJobGeofence(string identifier);
        Task<IEnumerable<Job>> GetJobsForEmployee(int employeeId);
        /// <summary>
        /// When employeeJobInclusion is omitted it defaults to All, so callers pass it only to
        /// choose another EmployeeJobInclusion value.
        /// </summary>
        Task<IEnumerable<Job>> GetJobsForEmployees(int[] employeeIdList, EmployeeJobInclusion employeeJobInclusion = EmployeeJobInclusion.All);
        Task<Job> GetLastUsedJobForEmployee(int employeeId);
        /// <summary>
        /// Each sorted-job method returns two named sequences, SortedJobs and RecentJobs, in one
        /// tuple, so a single await yields both lists.
        /// </summary>
        Task<(IEnumerable<Job> SortedJobs, IEnumerable<Job> RecentJobs)> GetSortedJobsForEmployee(int employeeId);
        Task<(IEnumerable<Job> SortedJobs, IEnumerable<Job> RecentJobs)> GetSortedJobsForEmployees(int currentEmployeeId, int[] employeeIdList);
        Task<(IEnumerable<Job> SortedJobs, IEnumerable<Job> RecentJobs)> GetSortedJobsForEmployees(int currentEmployeeId, int[] employeeIdList, EmployeeJobInclusion employeeJobInclusion);
        Task<IEnumerable<Job>> EmployeesHaveAccessToXJobs(int[] employeeIdList, int count, EmployeeJobInclusion employeeJobInclusion = EmployeeJobInclusion.All);
        Task SetOnlyOneJob(int employeeId);
        Task<Job> GetOnlyOneJob(int employeeId);
        Task<Job> RequestJobFromServer(int jobId);
        void UpdateJobAndTaskLastUsedForEmployee(int employeeId, Job job, TaskCode task);
        /// <summary>
        /// Each result pairs a job with its distance in kilometres; the caller supplies the
        /// coordinate, a kilometre limit and a count limit.
        /// </summary>
        Task<IEnumerable<(Job job, double distanceKm)>> GetNearbyJobsForEmployee(int employeeId, double lat, double lon, double maxDistanceInKm, int maxTake);
        /// <summary>
        /// Gives its answer as a bool and also yields a Task through the out parameter.
        /// </summary>
        bool ShouldRequestJobIfNotExists(int jobId, out Task task);
        void SyncronizeJobs(SyncPackage<JobModel> syncPackage);
        void SaveJob(Domain.Job job);
        Task<string> CheckEmployeeJobPermissions(int[] selectedEmployeeIds, int[] selectedGroupIds, int selectedJobId);
        Task<bool> UpdateJobStage(Job job);
        bool FillCustomer(Job job);     
        Task<IEnumerable<Job>> GetBaseJob();
        Task<bool> SaveJobInServer(Job job);
        Task<bool> PushObjectSyncChanged(int jobId);
    }
}
