using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi
{
    public class JobApi : IJobApi
    {
        private const string V2_ROUTE = "api/mobile/v2/job";
        private readonly IWebApi _api;

        #region Constructors

        public JobApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        public Task<IEnumerable<JobModel>> GetActiveAsync()
        {
            return _api.GetAsync<IEnumerable<JobModel>>($"{V2_ROUTE}/active");
        }

        public Task<IEnumerable<JobModel>> GetActiveAsync(DateTime since)
        {
            // This uses the same invariant, escaped format as the other sync queries: whole
            // seconds and no time zone. Any time zone conversion must happen before the call.
            var sSince = Uri.EscapeDataString(since.ToString(CultureInfo.InvariantCulture));
            return _api.GetAsync<IEnumerable<JobModel>>($"{V2_ROUTE}/active?Since={sSince}");
        }

        public Task<SyncPackage<JobModel>> GetSyncPackageAsync(DateTime since)
        {
            var sSince = Uri.EscapeDataString(since.ToString(CultureInfo.InvariantCulture));
            // The parameter is named since but is sent under the LastSync key that this route
            // reads.
            return _api.GetAsync<SyncPackage<JobModel>>($"{V2_ROUTE}/syncpackage?LastSync={sSince}");
        }

        public Task<bool> CheckForChangesAsync(DateTime lastSync)
        {
            var sLastSync = Uri.EscapeDataString(lastSync.ToString(CultureInfo.InvariantCulture));
            return _api.GetAsync<bool>($"{V2_ROUTE}/checkforchanges?LastSync={sLastSync}");
        }

        public Task<JobModel> UpdateJobAsync(JobModel job)
        {
            return _api.PostAsync<JobModel>($"{V2_ROUTE}/update", job);
        }

        public Task<JobModel> AddJobAsync(JobModel job)
        {
            return _api.PostAsync<JobModel>($"{V2_ROUTE}/create", job);
        }

        public Task<JobModel> GetJobAsync(int jobId)
        {
            // A single job is fetched through a get/ segment, unlike the invoice route, which puts
            // the id directly after the prefix.
            return _api.GetAsync<JobModel>($"{V2_ROUTE}/get/{jobId}");
        }

        public Task<JobModel> UpdateStage(JobModel job)
        {
            return _api.PostAsync<JobModel>($"{V2_ROUTE}/update/stage", job);
        }
    }
}
