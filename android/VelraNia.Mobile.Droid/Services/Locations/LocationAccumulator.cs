using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using VelraNia.Mobile.Domain.GpsTrak;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Services.GpsTrak;

namespace VelraNia.Mobile.Droid.Services.Locations
{
    public class LocationAccumulator : ILocationAccumulator
    {
        private readonly ILocationService _locationService;
        private readonly IGpsTrakLocationConsumer _consumer;

        private IPropagatorBlock<GpsTrakLocation, GpsTrakLocation> _currentTarget;

        public LocationAccumulator(
            ILocationService locationService,
            IGpsTrakLocationConsumer consumer)
        {
            _locationService = locationService;
            _consumer = consumer;
        }

        public async Task<GpsTrakLocation> GetLocation(int maxWaitSeconds = 30)
        {
            // Enabled is checked before permission, so a disabled service reports NotEnabled even
            // when permission is also missing.
            if (!_locationService.CurrentlyEnabled)
            {
                return GpsTrakLocation.NotEnabled;
            }

            if (!_locationService.Permitted)
            {
                return GpsTrakLocation.NotPermitted;
            }

            _currentTarget = _consumer.GetTarget(maxWaitSeconds);
            var locationObs = _locationService.Locations.Subscribe(OnLocationUpdated);

            // False when the target completes without yielding a location; this path then returns
            // NotAvailable.
            var available = await _currentTarget.OutputAvailableAsync();
            if (available)
            {
                try
                {
                    // If receiving fails, the exception is swallowed and the call falls through to
                    // NotAvailable.
                    var result = await _currentTarget.ReceiveAsync();
                    _currentTarget.Complete();
                    locationObs.Dispose();
                    return result;
                }
                catch
                {
                }
            }

            locationObs.Dispose();
            return GpsTrakLocation.NotAvailable;
        }

        private void OnLocationUpdated(GpsTrakLocation location)
        {
            // Updates without valid coordinates are dropped and never reach the target.
            if (location.HasValidCoordinates)
            {
                _currentTarget.Post(location);
            }
        }
    }
}
