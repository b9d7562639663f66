using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Synchronization;

namespace VelraNia.Mobile.Core.Synchronization
{
    /// <summary>
    /// Keeps the times of the last sync of each kind of data in the Settings table.
    /// </summary>
    public class SyncSettingsService : ISyncSettingsService
    {
        private readonly IDataAccess<Settings> _settingsDataAccess;
        private Settings _settings;

        public SyncSettingsService(IDataAccess<Settings> settingsDataAccess)
        {
            _settingsDataAccess = settingsDataAccess;
        }

        /// <summary>
        /// Loaded once and cached. When no row exists, a new, unsaved Settings is cached and
        /// returned, and a later save inserts it.
        /// </summary>
        public Settings GetSettings()
        {
            return _settings ?? (_settings = _settingsDataAccess.Get().FirstOrDefault() ?? new Settings());
        }

        public Task SaveSettingsAsync()
        {
            return SaveSettingsAsync(GetSettings());
        }

        /// <summary>
        /// Runs on the thread pool. The cache is swapped to the given object before the write, so
        /// GetSettings returns it even if InsertOrReplace throws.
        /// </summary>
        public Task SaveSettingsAsync(Settings settings)
        {
            return Task.Run(() =>
            {
                _settings = settings;
                _settingsDataAccess.InsertOrReplace(settings);
            });
        }
    }
}
