/*
 * Contract for an announcement with a fixed image size and a store link.
 */
using System.Threading.Tasks;

namespace VelraNia.Mobile.Services.TimeOff
{
    public interface IAnnouncementService
    {
        int AnnouncementImageHeight { get; }
        int AnnouncementImageWidth { get; }

        /// <summary>
        /// This is the only asynchronous member; the others return synchronously.
        /// </summary>
        Task GetAnnouncementInformation();
        bool ShouldViewAnnouncement();
        bool CanViewAnnouncement();
        void MarkAnnouncementAsSkipped();
        string GetAnnouncementImage();
        string GetStoreUrl();
    }
}
