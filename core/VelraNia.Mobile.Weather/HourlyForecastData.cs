/*
 * Public per-hour forecast entry built by Forecast. Icon holds a glyph string rather than the raw
 * icon name, and Time carries the location's offset.
 */
using System;

namespace VelraNia.Mobile.Weather
{
    public class HourlyForecastData
    {
        public DateTimeOffset Time { get; internal set; }
                        
        public string Summary { get; internal set; }

        public string Icon { get; internal set; }

        public double Temperature { get; internal set; }

        public double ApparentTemperature { get; internal set; }
    }
}
