/*
 * Provides current kiosk weather, calling the weather API at most about once an hour and otherwise
 * reading stored forecasts. The time of the last successful API call is kept in the key-value
 * store. A fresh fetch replaces the stored daily and hourly data and records the time. On a
 * location error, missing connectivity or an unsuccessful response, the service falls back to
 * stored data. Both paths then select the current daily and hourly entries the same way.
 */
using VelraNia.Mobile.Services.DataPersistence;
using VelraNia.Mobile.Services.Kiosk;
using VelraNia.Mobile.Weather;
using VelraNia.Mobile.Interfaces;
using VelraNia.Mobile.Services.Native;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using DailyForecastData = VelraNia.Mobile.Domain.DailyForecastData;
using HourlyForecastData = VelraNia.Mobile.Domain.HourlyForecastData;

namespace VelraNia.Mobile.Core.Kiosk
{
    public class KioskService : IKioskService
    {
        /// <summary>
        /// The minimum gap between API calls, compared against the stored last-retrieval time.
        /// </summary>
        private static TimeSpan MinimumRetrievalInterval = TimeSpan.FromHours(1);
        private readonly IWeatherService _weatherService;
        private readonly IKioskDataAccess _dataAccess;
        private readonly IKeyValueStore _keyValueStore;
        private readonly INetworkStatus _networkStatus;
        private readonly ILocationService _locationService;

        public KioskService(
            IWeatherService weatherService,
            IKioskDataAccess dataAccess,
            IKeyValueStore keyValueStore,
            INetworkStatus networkStatus,
            ILocationService locationService)
        {
            _weatherService = weatherService;
            _dataAccess = dataAccess;
            _keyValueStore = keyValueStore;
            _networkStatus = networkStatus;
            _locationService = locationService;
        }

        public Task<WeatherModel> GetWeatherForNow()
        {
            // A missing key yields the default DateTime (year 1), so the elapsed time is huge and
            // the first call always fetches. A retrieval 30 minutes ago stays under one hour, so
            // stored data is used.
            var timeSinceLastUpdate = DateTime.UtcNow - _keyValueStore.GetDateTime("last-api-retrieval", default(DateTime));
            return timeSinceLastUpdate > MinimumRetrievalInterval ? GetAndUpdateWeather() : GetStoredWeather();
        }

        private async Task<WeatherModel> GetAndUpdateWeather()
        {
            var networkStatus = _networkStatus;
            var gpsLocation = await _locationService.GetPresentLocation(8);
            // A fetch needs both a valid location and internet reachability. If either is missing,
            // stored data is used.
            if (!gpsLocation.HasError && networkStatus.GetInternetReachability())
            {
                var da = _dataAccess;
                var ws = _weatherService;
                var location = gpsLocation;
                var response = await ws.GetForcastAsync(location.Latitude, location.Longitude);
                if (!response.IsSuccess)
                {
                    return await GetStoredWeather();
                }

                // Local time is captured for selecting the current entries, while the retrieval
                // stamp is stored in UTC to match the comparison in GetWeatherForNow.
                var now = DateTime.Now;
                _keyValueStore.Set("last-api-retrieval", DateTime.UtcNow);
                // Select is deferred, so the projections are evaluated again each time
                // ResetWeatherData and GetCurrentData enumerate them.
                var daily = response.Data.Daily.Select(x => new DailyForecastData
                {
                    Low = x.Low,
                    Date = x.Time.DateTime,
                    High = x.High
                });
                var hourly = response.Data.Hourly.Select(x =>
                    new HourlyForecastData
                    {
                        Date = x.Time.DateTime,
                        Icon = x.Icon,
                        Summary = x.Summary,
                        Temp = x.Temperature
                    });
                await da.ResetWeatherData(daily, hourly);
                var (currentDaily, currentHourly) = GetCurrentData(now, daily, hourly);
                return new WeatherModel(currentDaily, currentHourly);
            }

            return await GetStoredWeather();
        }

        private async Task<WeatherModel> GetStoredWeather()
        {
            var da = _dataAccess;
            var storedForecastData = await da.GetDailyForcastData();
            var storedHourlyData = await da.GetHourlyForcastData();
            var (currentDaily, currentHourly) = GetCurrentData(DateTime.Now, storedForecastData, storedHourlyData);

            return new WeatherModel(currentDaily, currentHourly);
        }

        /// <summary>
        /// Picks the earliest daily entry dated today or later, and the earliest hourly entry
        /// strictly after now. For example, at 14:30 with hourly entries at 14:00 and 15:00, the
        /// 15:00 entry is chosen. A null or exhausted sequence yields null for that part.
        /// </summary>
        private (DailyForecastData Daily, HourlyForecastData Hourly) GetCurrentData(
            DateTime now,
            System.Collections.Generic.IEnumerable<DailyForecastData> daily,
            System.Collections.Generic.IEnumerable<HourlyForecastData> hourly)
        {
            var currentDaily = (daily ?? Enumerable.Empty<DailyForecastData>())
                .OrderBy(x => x.Date)
                .FirstOrDefault(x => x.Date >= now.Date);
            var currentHourly = (hourly ?? Enumerable.Empty<HourlyForecastData>())
                .OrderBy(x => x.Date)
                .FirstOrDefault(x => x.Date > now);

            return (currentDaily, currentHourly);
        }

        private T GetService<T>(Func<T> getter) where T : class
        {
            if (getter == null)
            {
                throw new ArgumentNullException(nameof(getter), $"Getter for type {typeof(T)} is null.");
            }

            var result = getter();

            if (result == null)
            {
                throw new NullReferenceException($"Service returned for type {typeof(T)} is null.");
            }

            return result;
        }
    }
}
