/*
 * Converts a free-text address into up to 50 candidate coordinates using the platform Geocoder. It
 * returns an empty sequence when no geocoder backend is present, when nothing matches, or when the
 * lookup throws, since all exceptions are swallowed.
 */
using VelraNia.Mobile.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Droid.Implementations
{
    public class Geocoder : IGeocoder
    {
        private const int MaxGeocodeResults = 50;

        public async Task<IEnumerable<GeocodeResult>> GetLatLonFromAddress(string address)
        {
            var geocodeResults = Enumerable.Empty<GeocodeResult>();

            if (global::Android.Locations.Geocoder.IsPresent)
            {
                try
                {
                    using (var geocoder = new global::Android.Locations.Geocoder(global::Android.App.Application.Context))
                    {
                        var addresses = geocoder.GetFromLocationName(address, MaxGeocodeResults);

                        if (!addresses.IsNullOrEmpty())
                        {
                            // Street joins house number and street name with a space. C# treats a
                            // null part as empty, so a missing number yields " Main St" with a
                            // leading space.
                            geocodeResults = addresses.Select(a => new GeocodeResult
                            {
                                City = a.Locality,
                                Country = a.CountryName,
                                Latitude = a.Latitude,
                                Longitude = a.Longitude,
                                Postal = a.PostalCode,
                                State = a.AdminArea,
                                Street = a.SubThoroughfare + " " + a.Thoroughfare
                            });
                        }
                    }
                }
                catch { }
            }

            return geocodeResults;
        }
    }
}
