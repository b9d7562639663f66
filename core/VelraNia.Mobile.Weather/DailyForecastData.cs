/*
 * Public per-day forecast entry built by Forecast, holding an offset-adjusted timestamp and the
 * day's low and high temperatures.
 */
using System;

namespace VelraNia.Mobile.Weather
{
    public class DailyForecastData
    {
        public DateTimeOffset Time { get; internal set; }
        
        public double Low { get; internal set; }

        public double High { get; internal set; }
    }
}
