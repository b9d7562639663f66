/*
 * Base adapter that runs a subclass's pull or push inside an ISyncScope. It checks the capability
 * flag, waits on the scope, runs the work and releases the scope on success or failure.
 */
using VelraNia.Mobile.Services.Synchronization;
using System;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Core.Synchronization
{

    public abstract class ThreadSafeDomainSyncAdapter<T> : IDomainSyncAdapter
    {
        public abstract bool CanPush { get; }
        public abstract bool CanPull { get; }

        private readonly ISyncScope<T> _scope;

        protected ThreadSafeDomainSyncAdapter(ISyncScope<T> scope)
        {
            _scope = scope;
        }

        public virtual Type DomainType
        {
            get { return typeof(T); }
        }

        async Task<bool> IDomainSyncAdapter.Pull(DateTime lastSyncDate)
        {
            // Calling an unsupported direction throws instead of returning false.
            if (!CanPull) throw new NotSupportedException();

            _scope.Wait();

            try
            {
                // Blocks on the work instead of awaiting it, so Release runs on the same thread as
                // Wait, as a thread-affine scope such as MutexScope requires. With no await, this
                // method runs synchronously.
                var result = ExecutePullInScope(lastSyncDate).GetAwaiter().GetResult();

                _scope.Release();

                return result;
            }
            catch (Exception)
            {
                // Release the scope before rethrowing so a failure does not hold it.
                _scope.Release();
                throw;
            }
        }

        async Task<bool> IDomainSyncAdapter.Push(DateTime lastSyncDate)
        {
            if (!CanPush) throw new NotSupportedException();

            _scope.Wait();
            try
            {
                var result = ExecutePushInScope(lastSyncDate).GetAwaiter().GetResult();
                _scope.Release();

                return result;
            }
            catch (Exception)
            {
                _scope.Release();
                throw;
            }
        }

        /// <summary>
        /// The defaults do nothing and report success; subclasses override the direction they
        /// support.
        /// </summary>
        protected virtual Task<bool> ExecutePullInScope(DateTime lastSyncDate)
        {
            return Task.FromResult(true);
        }

        protected virtual Task<bool> ExecutePushInScope(DateTime lastSyncDate)
        {
            return Task.FromResult(true);
        }
    }

}
