/*
 * Declares a single asynchronous call that yields the weather model for the present moment.
 */
using VelraNia.Mobile.Models;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Services.Kiosk
{
    public interface IKioskService
    {
        Task<WeatherModel> GetWeatherForNow();
    }
}
