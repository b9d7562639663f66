/*
 * Serves the task API from MockDataForTaskApi. Both active-task queries return every task, and the
 * change check always reports false.
 */
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi.TaskCode
{
    public class MockTaskApi : ITaskApi
    {
        /// <summary>
        /// Echoes the given task back unchanged. Nothing is stored, so later queries do not include
        /// it.
        /// </summary>
        public Task<TaskModel> AddTask(TaskModel task)
        {
            return Task.FromResult(task);
        }

        public Task<bool> CheckForChangesAsync(DateTime lastSync)
        {
            return Task.FromResult(false);
        }

        public Task<IEnumerable<TaskModel>> GetActiveAsync()
        {
            return Task.FromResult(MockDataForTaskApi.GetTasks());
        }

        public Task<IEnumerable<TaskModel>> GetActiveAsync(DateTime since)
        {
            return Task.FromResult(MockDataForTaskApi.GetTasks());
        }

        public Task<SyncPackage<TaskModel>> GetSyncPackageAsync(DateTime lastSync)
        {
            return Task.FromResult(MockDataForTaskApi.GetSyncPackageForTasks());
        }

        /// <summary>
        /// Ignores taskId and returns the first task, TaskId 1; it would return null only if the
        /// array were empty.
        /// </summary>
        public Task<TaskModel> GetTaskAsync(int taskId)
        {
            return Task.FromResult(MockDataForTaskApi.GetTasks().FirstOrDefault());
        }
    }
}
