/*
 * Declares one call pulling a sync package of reminder models from a given sync date.
 */
using VelraNia.Mobile.Models;
using System;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    public interface IRemindersApi
    {
        Task<SyncPackage<Models.RecommendedReminders.ReminderModel>> GetSyncPackage(DateTime lastSyncDate);
    }
}
