/*
 * Declares task calls: list active tasks, optionally since a time, check for changes, pull a sync
 * package, add one task and fetch one by id.
 */
using VelraNia.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    public interface ITaskApi
    {
        Task<IEnumerable<TaskModel>> GetActiveAsync();
        Task<IEnumerable<TaskModel>> GetActiveAsync(DateTime since);
        Task<bool> CheckForChangesAsync(DateTime lastSync);
        Task<SyncPackage<TaskModel>> GetSyncPackageAsync(DateTime lastSync);

        Task<TaskModel> AddTask(TaskModel task);

        Task<TaskModel> GetTaskAsync(int taskId);
    }
}
