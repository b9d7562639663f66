/*
 * Answers IJobApi from MockDataForJobApi. Add and update return the job passed in unchanged, reads
 * return the five fixed jobs whatever date is given, and CheckForChangesAsync always reports
 * false.
 */
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi.Job
{
    public class MockJobApi : IJobApi
    {
        public Task<JobModel> AddJobAsync(JobModel job)
        {
            return Task.FromResult(job);
        }

        public Task<bool> CheckForChangesAsync(DateTime lastSync)
        {
            return Task.FromResult(false);
        }

        public Task<IEnumerable<JobModel>> GetActiveAsync()
        {
            return Task.FromResult(MockDataForJobApi.GetJobModels());
        }

        public Task<IEnumerable<JobModel>> GetActiveAsync(DateTime since)
        {
            return Task.FromResult(MockDataForJobApi.GetJobModels());
        }

        public Task<JobModel> GetJobAsync(int jobId)
        {
            // Yields null for any jobId other than 1 to 5.
            return Task.FromResult(MockDataForJobApi.GetJobModel(jobId));
        }

        public Task<SyncPackage<JobModel>> GetSyncPackageAsync(DateTime since)
        {
            return Task.FromResult(MockDataForJobApi.GetSyncPackageForJob());
        }

        public Task<JobModel> UpdateJobAsync(JobModel job)
        {
            return Task.FromResult(job);
        }

        /// <summary>
        /// Returns job 1 regardless of the job passed in.
        /// </summary>
        public Task<JobModel> UpdateStage(JobModel job)
        {
            return Task.FromResult(MockDataForJobApi.UpdateStage(job));
        }
    }
}
