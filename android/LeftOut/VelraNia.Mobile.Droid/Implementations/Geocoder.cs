/*
 * Forward-geocodes an address string with the platform Geocoder and maps up to 50 candidates to
 * GeocodeResult. It returns an empty sequence when no geocoder backend is present. Any failure is
 * wrapped in GeocoderException carrying only the original message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Interfaces;
using Android.App;
using Android.Locations;

namespace VelraNia.Mobile.Droid.Implementations
{
    public class Geocoder : IGeocoder
    {
        public async Task<System.Collections.Generic.IEnumerable<GeocodeResult>> GetLatLonFromAddress(string address)
        {
            try
            {
                if (!Android.Locations.Geocoder.IsPresent)
                {
                    return Enumerable.Empty<GeocodeResult>();
                }

                var geocodeResult = await new Android.Locations.Geocoder(Android.App.Application.Context).GetFromLocationNameAsync(address, 50);
                // Select is lazy, so this mapping runs when the caller enumerates, outside the try
                // block. Street joins house number and road, so "12" and "Main St" give "12 Main
                // St"; a null part becomes empty and leaves a stray space.
                return geocodeResult.Select(x => new GeocodeResult
                {
                    City = x.Locality,
                    Country = x.CountryName,
                    Latitude = x.Latitude,
                    Longitude = x.Longitude,
                    Postal = x.PostalCode,
                    State = x.AdminArea,
                    Street = x.SubThoroughfare + " " + x.Thoroughfare
                });
                
            }
            catch (Exception ex)
            {
                throw new GeocoderException(ex.Message);
            }
        }
    }
}
