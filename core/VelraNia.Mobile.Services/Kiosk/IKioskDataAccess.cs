/*
 * Declares reading stored daily and hourly forecasts, and replacing both sets in a single
 * ResetWeatherData call.
 */
using VelraNia.Mobile.Domain;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Services.Kiosk
{
    public interface IKioskDataAccess
    {
        Task<List<DailyForecastData>> GetDailyForcastData();
        Task<List<HourlyForecastData>> GetHourlyForcastData();
        Task ResetWeatherData(IEnumerable<DailyForecastData> daily, IEnumerable<HourlyForecastData> hourly);
    }
}
