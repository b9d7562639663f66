using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi
{
    public class TaskApi : ITaskApi
    {
        private const string V2_ROUTE = "api/mobile/v2/task";
        private readonly IWebApi _api;

        #region Constructors

        public TaskApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        /// <summary>
        /// This overload fetches all active tasks; the other one adds a Since filter.
        /// </summary>
        public Task<IEnumerable<TaskModel>> GetActiveAsync()
        {
            return _api.GetAsync<IEnumerable<TaskModel>>($"{V2_ROUTE}/active");
        }

        public Task<IEnumerable<TaskModel>> GetActiveAsync(DateTime since)
        {
            // Invariant culture keeps the date format independent of the device locale. Escaping
            // is needed because the string holds slashes, spaces and colons.
            var sSince = Uri.EscapeDataString(since.ToString(CultureInfo.InvariantCulture));
            return _api.GetAsync<IEnumerable<TaskModel>>($"{V2_ROUTE}/active?Since={sSince}");
        }

        public Task<bool> CheckForChangesAsync(DateTime lastSync)
        {
            var sLastSync = Uri.EscapeDataString(lastSync.ToString(CultureInfo.InvariantCulture));
            return _api.GetAsync<bool>($"{V2_ROUTE}/checkforchanges?LastSync={sLastSync}");
        }

        public Task<SyncPackage<TaskModel>> GetSyncPackageAsync(DateTime lastSync)
        {
            var sLastSync = Uri.EscapeDataString(lastSync.ToString(CultureInfo.InvariantCulture));
            return _api.GetAsync<SyncPackage<TaskModel>>($"{V2_ROUTE}/syncpackage?LastSync={sLastSync}");
        }

        public Task<TaskModel> AddTask(TaskModel task)
        {
            // Returns the task as the server sends it back, not the argument.
            return _api.PostAsync<TaskModel>($"{V2_ROUTE}/create", task);
        }

        public Task<TaskModel> GetTaskAsync(int taskId)
        {
            return _api.GetAsync<TaskModel>($"{V2_ROUTE}/get/{taskId}");
        }
    }
}
