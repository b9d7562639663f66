/*
 * Raw per-day record read from the forecast response, times in Unix seconds.
 */
namespace VelraNia.Mobile.Weather
{
    internal class DailyDataModel
    {
        public long Time { get; set; }

        public double TemperatureHigh { get; set; }

        public double TemperatureLow { get; set; }
    }
}
