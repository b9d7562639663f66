using System;
using System.Globalization;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.RecommendedReminders;

namespace VelraNia.Mobile.WebApi
{
    public class RemindersApi : IRemindersApi
    {
        private const string V2_ROUTE = "api/mobile/v2/reminders";
        private readonly IWebApi _api;

        #region Constructors

        public RemindersApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        public Task<SyncPackage<ReminderModel>> GetSyncPackage(DateTime lastSyncDate)
        {
            // Invariant culture keeps the format the same on every device. The string carries no
            // offset, and escaping covers its slashes, spaces and colons.
            var sLastSync = Uri.EscapeDataString(lastSyncDate.ToString(CultureInfo.InvariantCulture));
            return _api.GetAsync<SyncPackage<ReminderModel>>($"{V2_ROUTE}/syncpackage?LastSync={sLastSync}");
        }
    }
}
