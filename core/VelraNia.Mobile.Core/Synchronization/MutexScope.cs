/*
 * Named OS mutex keyed by typeof(T).FullName, so every scope for the same T shares one lock, even
 * across instances.
 */
using VelraNia.Mobile.Services.Synchronization;
using System;
using System.Threading;

namespace VelraNia.Mobile.Core.Synchronization
{
    public class MutexScope<T> : ISyncScope<T>
    {
        private readonly Mutex _mut;

        public MutexScope()
        {
            var mutexName = typeof(T).FullName;

            Mutex mutex;
            // Opens the mutex if it already exists, otherwise creates it unowned.
            _mut = Mutex.TryOpenExisting(mutexName, out mutex)
                ? mutex
                : new Mutex(false, mutexName);
        }


        void ISyncScope<T>.Release()
        {
            // A Mutex is thread-affine, so Release must run on the thread that called Wait.
            _mut.ReleaseMutex();
        }

        void ISyncScope<T>.Wait()
        {
            if (!_mut.WaitOne(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("Timed out waiting for the synchronization mutex.");
        }
    }
}
