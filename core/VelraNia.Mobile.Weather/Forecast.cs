/*
 * Turns a deserialized forecast model into public hourly and daily sequences. The constructor
 * reads the model's hour offset and converts each entry's Unix-seconds time into a DateTimeOffset
 * at that offset. It also maps each hourly icon name to a glyph string through GetWeatherIconFont.
 * A missing section or data list becomes an empty sequence. The projections are lazy LINQ Select
 * queries, so every enumeration reruns the mapping and creates new entry objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.Weather
{
    public class Forecast    
    {        
        #region Properties

        public IEnumerable<HourlyForecastData> Hourly { get; }

        public IEnumerable<DailyForecastData> Daily { get; }

        #endregion

        #region Construction

        internal Forecast(CompositeDataModel model)
        {
            // Offset is in hours and may be fractional, so 5.5 gives +05:30.
            var timeZoneOffset = TimeSpan.FromHours(model.Offset);

            // The epoch is built at UTC and then shifted, so the instant stays the same and only
            // the displayed offset changes. For example, with Offset -5 and Time 3600, the result
            // is 1969-12-31 21:00 -05:00, which is 01:00 UTC.
            var baseUnix = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero).ToOffset(timeZoneOffset);

            if (model.Hourly != null && model.Hourly.Data != null)            
                Hourly = model.Hourly.Data.Select(x => new HourlyForecastData
                {
                    ApparentTemperature = x.ApparentTemperature,
                    Icon = GetWeatherIconFont(x.Icon),
                    Summary = x.Summary,
                    Temperature = x.Temperature,
                    Time = baseUnix.AddSeconds(x.Time)
                });            
            else            
                Hourly = Enumerable.Empty<HourlyForecastData>();

            if (model.Daily != null && model.Daily.Data != null)
                Daily = model.Daily.Data.Select(x => new DailyForecastData
                { 
                    Time = baseUnix.AddSeconds(x.Time),
                    Low = x.TemperatureLow,
                    High = x.TemperatureHigh
                });
            else            
                Daily = Enumerable.Empty<DailyForecastData>();        
        }

        #endregion
        
        /// <summary>
        /// Any name not listed, including null, falls to the default branch and gets the same glyph
        /// as clear-day.
        /// </summary>
        private string GetWeatherIconFont(string icon)
        {
            switch (icon)
            {
                case "clear-day":
                    return "\uF00D";
                case "clear-night":
                    return "\uF02E";
                case "rain":
                    return "\uF008";
                case "snow":
                    return "\uF00A";
                case "sleet":
                    return "\uF0B2";
                case "wind":
                    return "\uF085";
                case "fog":
                    return "\uF003";
                case "cloudy":
                    return "\uF002";
                case "partly-cloudy-day":
                    return "\uF002";
                case "partly-cloudy-night":
                    return "\uF083";
                default:
                    return "\uF00D";
            }
        }        
    }
}
