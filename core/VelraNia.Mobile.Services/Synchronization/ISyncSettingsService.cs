/*
 * Declares reading Settings and saving them asynchronously, either the current settings or a given
 * instance.
 */
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Services.Synchronization
{
    public interface ISyncSettingsService
    {
        Settings GetSettings();

        Task SaveSettingsAsync();

        Task SaveSettingsAsync(Settings settings);
    }
}
