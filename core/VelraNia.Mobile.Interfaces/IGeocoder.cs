/*
 * Declares an asynchronous lookup from an address string to coordinates. One address may yield
 * several GeocodeResult entries, each holding address parts and latitude and longitude.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Interfaces
{
    public interface IGeocoder
    {
        Task<IEnumerable<GeocodeResult>> GetLatLonFromAddress(string address);
    }

    public class GeocodeResult
    {
        public string Street { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Postal { get; set; }

        public string Country { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
