using VelraNia.Mobile.Domain.Authentication;
using System;
using System.Linq;

namespace VelraNia.Mobile.Services.Support
{
    /// <summary>
    /// SetUser and OpenChatInterface return nothing; unread counts arrive through
    /// UnreadMessageCount.
    /// </summary>
    public interface IChatLauncher
    {
        // Observable that indicates the number of unread messages waiting for the user from the agent
        IObservable<int> UnreadMessageCount { get; }

        void SetUser(User user);

        void OpenChatInterface();
    }
}
