/*
 * Implements the event channel with a Reactive Extensions Subject. AddEvent logs the event and
 * then calls OnNext, which hands the event synchronously to every observer subscribed to Queue at
 * that moment.
 */
using System;
using System.Reactive.Subjects;
using Serilog;

namespace VelraNia.Mobile.Services.Synchronization
{
    public class PushObjectEventNotification : IPushObjectEventNotification
    {
        private readonly ILogger _logger;

        public PushObjectEventNotification(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// A Subject keeps no history, so an observer that subscribes after an AddEvent call never
        /// receives that earlier event.
        /// </summary>
        public IObservable<PushObjectEvent> Queue { get => _pushObjectEventSubject; }

        private readonly Subject<PushObjectEvent> _pushObjectEventSubject = new Subject<PushObjectEvent>();

        public void AddEvent(PushObjectEvent pushObjectEvent)
        {
            _logger.Information("Event for " + pushObjectEvent.ToLoggingString());
            _pushObjectEventSubject.OnNext(pushObjectEvent);
        }
    }
}
