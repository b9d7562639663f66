/*
 * Declares opening support by phone, email or chat, each reporting a bool, and handing out the
 * chat launcher.
 */
using VelraNia.Mobile.Domain.Authentication;

namespace VelraNia.Mobile.Services.Support
{
    public interface ISupportService
    {
        bool OpenSupportPhoneCall();
        bool OpenSupportEmail();
        bool OpenSupportChat();
        IChatLauncher GetChatLauncher();
    }
}
