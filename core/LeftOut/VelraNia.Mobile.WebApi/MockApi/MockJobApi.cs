/*
 * Implements IJobApi with already-completed tasks: reads come from MockDataForJobApi, while update
 * and add return the given job unchanged without storing it, so later reads never show those
 * changes.
 */
using System;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;
using Newtonsoft.Json;

namespace VelraNia.Mobile.WebApi.MockApi
{
	/// <summary>
	/// Mock Job Api for testing
	/// </summary>
	public class MockJobApi : IJobApi
	{
		public Task<SyncPackage<JobModel>> GetSyncPackageAsync(DateTime since)
		{
			return Task.FromResult(MockDataForJobApi.GetSyncPackageForJob());
		}

		public Task<JobModel> UpdateJobAsync(JobModel job)
		{
			return Task.FromResult(job);
		}

		public Task<JobModel> AddJobAsync(JobModel job)
		{
			return Task.FromResult(job);
		}

		/// <summary>
		/// The task's result is FirstOrDefault's default value when no job has jobId.
		/// </summary>
		public Task<JobModel> GetJobAsync(int jobId)
		{
			return Task.FromResult(MockDataForJobApi.GetJobModel(jobId));
		}

		public Task<JobModel> UpdateStage(JobModel job)
		{
			return Task.FromResult(MockDataForJobApi.UpdateStage(job));
		}
	}
}
