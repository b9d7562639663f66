using System;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.Services.DataPersistence;

namespace VelraNia.Mobile.Services.GpsTrak
{
    /// <summary>
    /// Hands out targets that take the locations posted to them for at most <c>maxTime</c> seconds;
    /// a target completes empty when no location came in time.
    /// </summary>
    public class GpsTrakLocationConsumer : IGpsTrakLocationConsumer
    {
        private const string LastLocationKey = "GpsTrakLastLocationTime";

        private readonly IKeyValueStore _keyValueStore;

        public GpsTrakLocationConsumer(IKeyValueStore keyValueStore)
        {
            _keyValueStore = keyValueStore;
        }

        /// <summary>
        /// maxTime must be zero or more; a negative value makes Task.Delay throw.
        /// </summary>
        public IPropagatorBlock<GpsTrakLocation, GpsTrakLocation> GetTarget(int maxTime = 30)
        {
            var target = new TransformBlock<GpsTrakLocation, GpsTrakLocation>(location =>
            {
                // Each location's time stamp is saved under LastLocationKey as it passes through.
                _keyValueStore.Set(LastLocationKey, location.TimeStamp);
                return location;
            });
            // The timer starts when the target is made, not at the first post; after Complete new
            // posts are declined while queued ones still drain.
            Task.Delay(TimeSpan.FromSeconds(maxTime)).ContinueWith(_ => target.Complete());
            return target;
        }
    }
}
