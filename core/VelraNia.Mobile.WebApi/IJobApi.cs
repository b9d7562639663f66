using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    /// <summary>
    /// Jobs are keyed by int. GetActiveAsync returns bare lists, GetSyncPackageAsync returns a
    /// SyncPackage and CheckForChangesAsync returns only a bool, so the bool can decide whether a
    /// full sync is fetched. UpdateJobAsync and AddJobAsync return null on failure, so callers
    /// check the result before replacing local data.
    /// </summary>
    public interface IJobApi
    {
        /// <summary>
        /// Retrieves all active jobs.
        /// </summary>
        /// <returns>A collection of active jobs.</returns>
        Task<IEnumerable<JobModel>> GetActiveAsync();

        /// <summary>
        /// Retrieves all active jobs that have a modified date greater then the 'since' date.
        /// </summary>
        /// <param name="since"></param>
        /// <returns></returns>
        Task<IEnumerable<JobModel>> GetActiveAsync(DateTime since);

        /// <summary>
        /// Retrieves a SyncPackage for all jobs owned by one your employees or someone you share the same job with.
        /// </summary>
        /// <param name="since">The date and time of the last sync.</param>
        /// <returns>A SyncPackage of Jobs.</returns>
        Task<SyncPackage<JobModel>> GetSyncPackageAsync(DateTime since);

        /// <summary>
        /// Checks if any new changes (modifications or new records) for your jobs. 
        /// </summary>
        /// <param name="lastSync">The time of the last sync.</param>
        /// <returns>True if there is new changes for the jobs</returns>
        Task<bool> CheckForChangesAsync(DateTime lastSync);

        /// <summary>
        /// Attempts to update a job on the server and returns null if it fails or the updated version from the server if it was successful.
        /// </summary>
        /// <param name="job">The job to be updated</param>
        /// <returns>The updated object or null</returns>
        Task<JobModel> UpdateJobAsync(JobModel job);

        /// <summary>
        /// Attempts to add this job to the server and will return null if the job werent successfully added or an object of the job with the new values from the server if it was added.
        /// </summary>
        /// <param name="job">The job to add</param>
        /// <returns>null if the job was unable to be added or an object of the job that was successfully added</returns>
        Task<JobModel> AddJobAsync(JobModel job);

        /// <summary>
        /// Attempts to get a job from the server by JobId.
        /// </summary>
        /// <param name="jobId">The JobId to retrieve</param>
        /// <returns>The job with the passed in JobId</returns>
        Task<JobModel> GetJobAsync(int jobId);

        /// <summary>
        /// Stage changes go through this call rather than UpdateJobAsync, and a JobModel comes back
        /// as with that call.
        /// </summary>
        Task<JobModel> UpdateStage(JobModel job);
    }
}
