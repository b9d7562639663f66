using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi.ClockEvent
{
    /// <summary>
    ///     Interface Api class contains all the api methods assosciated with Announcement.
    /// </summary>
    public interface IAnnouncementApi
    {
        /// <summary>
        /// Tuple order is found flag, content url, click-through url, can-skip flag. On failure,
        /// both strings are empty.
        /// </summary>
        Task<(bool, string, string, bool)> GetAnnoucement();
    }
}
