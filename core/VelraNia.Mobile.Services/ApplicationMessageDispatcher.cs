using System;
using System.Reactive.Subjects;
using VelraNia.Mobile.Domain.ApplicationMessages;

namespace VelraNia.Mobile.Services
{
    /// <summary>
    /// Carries each posted <see cref="ApplicationMessage"/> to every subscriber.
    /// </summary>
    public class ApplicationMessageDispatcher : IApplicationMessageDispatcher, IObservable<ApplicationMessage>
    {
        /// <summary>
        /// One Subject serves every message. A post reaches only observers subscribed at that
        /// moment and is not replayed to later ones. Observers run on the posting thread.
        /// </summary>
        private readonly Subject<ApplicationMessage> _messages = new Subject<ApplicationMessage>();

        public void Post(ApplicationMessage message)
        {
            _messages.OnNext(message);
        }

        public IDisposable Subscribe(IObserver<ApplicationMessage> observer)
        {
            return _messages.Subscribe(observer);
        }
    }
}
