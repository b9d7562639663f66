/*
 * Answers IRemindersApi with MockDataForReminderApi's two-reminder package; lastSyncDate is
 * ignored, so every call returns the same reminders.
 */
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.RecommendedReminders;
using System;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.MockApi.Reminders
{
    public class MockRemindersApi : IRemindersApi
    {
        public Task<SyncPackage<ReminderModel>> GetSyncPackage(DateTime lastSyncDate)
        {
            return Task.FromResult(MockDataForReminderApi.GetRemindersSyncPackage());
        }
    }
}
