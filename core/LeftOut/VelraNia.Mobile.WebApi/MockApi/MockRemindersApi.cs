/*
 * Implements IRemindersApi by ignoring lastSyncDate and returning the fixed reminder sync package
 * as an already completed task.
 */
namespace VelraNia.Mobile.WebApi.MockApi
{
  using System;
  using System.Threading.Tasks;

  using VelraNia.Mobile.Models;
  using VelraNia.Mobile.Models.RecommendedReminders;

  public class MockRemindersApi : IRemindersApi
  {
    public Task<SyncPackage<ReminderModel>> GetSyncPackage(DateTime lastSyncDate)
    {
      return Task.FromResult(MockDataForReminderApi.GetRemindersSyncPackage());
    }
  }
}
