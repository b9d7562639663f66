/*
 * Declares a publish-and-subscribe channel for application messages: Post sends a message, and
 * disposing the value from Subscribe ends that subscription.
 */
using System;
using VelraNia.Mobile.Domain.ApplicationMessages;

namespace VelraNia.Mobile.Services
{
    public interface IApplicationMessageDispatcher
    {
        void Post(ApplicationMessage message);
        
        IDisposable Subscribe(IObserver<ApplicationMessage> observer);
    }
}
