/*
 * Contract for fetching a forecast for a latitude and longitude, wrapped in a ResponsePackage.
 */
using VelraNia.Mobile.WebApi;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Weather
{
    public interface IWeatherService
    {        
        Task<ResponsePackage<Forecast>> GetForcastAsync(double lat, double lon);
    }
}
