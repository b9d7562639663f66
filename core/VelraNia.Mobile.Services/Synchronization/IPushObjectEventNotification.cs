/*
 * Declares an event channel: AddEvent posts a PushObjectEvent, and Queue exposes the stream of
 * posted events to observers.
 */
using System;

namespace VelraNia.Mobile.Services.Synchronization
{
    public interface IPushObjectEventNotification
    {
        IObservable<PushObjectEvent> Queue { get; }
        void AddEvent(PushObjectEvent pushObjectEvent);
    }
}
