/*
 * Serves five fixed task records for ITaskApi from a static array built once. GetSyncPackageAsync
 * wraps that array in a new package on each call, AddTask returns its input unchanged, and
 * GetTaskAsync returns the first task whatever id it is given. Nothing is ever added to or removed
 * from the array, so every caller sees the same five tasks.
 */
namespace VelraNia.Mobile.WebApi.MockApi
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;

  using VelraNia.Mobile.Models;

  public static class MockDataForTaskApi
  {
    /// <summary>
    /// Tasks 1, 4 and 5 use TaskRestriction.None, task 2 uses AssignedEmployees and task 3 uses
    /// AssignedCrews, each stored as a byte cast. Tasks 4 and 5 share Code "ts", so Code is not
    /// unique in this data; TaskId is.
    /// </summary>
    internal static readonly TaskModel[] Tasks = new TaskModel[]
                                                 {
                                                   new TaskModel()
                                                   {
                                                     Code = "ts1", 
                                                     TaskId = 1, 
                                                     Name = "Task 1", 
                                                     RestrictionTypeEmployee = (byte)TaskRestriction.None
                                                   },
                                                   new TaskModel()
                                                   {
                                                     Code = "ts2", 
                                                     TaskId = 2, 
                                                     Name = "Task 2", 
                                                     RestrictionTypeEmployee =
                                                       (byte)TaskRestriction.AssignedEmployees
                                                   },
                                                   new TaskModel()
                                                   {
                                                     Code = "ts3", 
                                                     TaskId = 3, 
                                                     Name = "Task 3", 
                                                     RestrictionTypeEmployee =
                                                       (byte)TaskRestriction.AssignedCrews
                                                   },
                                                   new TaskModel()
                                                   {
                                                     Code = "ts", 
                                                     TaskId = 4, 
                                                     Name = "Task 4", 
                                                     RestrictionTypeEmployee = (byte)TaskRestriction.None
                                                   },
                                                   new TaskModel()
                                                   {
                                                     Code = "ts", 
                                                     TaskId = 5, 
                                                     Name = "Task 5", 
                                                     RestrictionTypeEmployee = (byte)TaskRestriction.None
                                                   }
                                                 };

    /// <summary>
    /// Returns the array itself typed as IEnumerable, not a copy, so every caller shares the same
    /// five objects.
    /// </summary>
    internal static IEnumerable<TaskModel> GetTasks()
    {
      return Tasks;
    }

    /// <summary>
    /// AsEnumerable does not copy the array, so Updates refers to the shared array. Every package
    /// carries all five tasks, and its SyncDate is the time of the call.
    /// </summary>
    internal static SyncPackage<TaskModel> GetSyncPackageForTasks()
    {
      return new SyncPackage<TaskModel>()
      {
        SyncDate = DateTime.UtcNow, 
        Updates = Tasks.AsEnumerable()
      };
    }
  }

  public class MockTaskApi : ITaskApi
  {
    #region Implementation of ITaskApi

    /// <summary>
    /// lastSync is ignored, so callers receive the full task list on every sync.
    /// </summary>
    public Task<SyncPackage<TaskModel>> GetSyncPackageAsync(DateTime lastSync)
    {
      return Task.FromResult(MockDataForTaskApi.GetSyncPackageForTasks());
    }

    /// <summary>
    /// Echoes the given task without storing it or assigning an id, so it never appears in later
    /// sync packages or lookups.
    /// </summary>
    public Task<TaskModel> AddTask(TaskModel task)
    {
      return Task.FromResult(task);
    }

    /// <summary>
    /// taskId is ignored. Because the array is non-empty, FirstOrDefault always yields TaskId 1;
    /// for example, GetTaskAsync(3) returns "Task 1", not "Task 3".
    /// </summary>
    public Task<TaskModel> GetTaskAsync(int taskId)
    {
      return Task.FromResult(MockDataForTaskApi.GetTasks().FirstOrDefault());
    }

    #endregion
  }
}
