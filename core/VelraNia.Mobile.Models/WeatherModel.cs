using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Models
{
	/// <summary>
	/// Daily and hourly forecasts kept together. Each is stored as passed and may be null.
	/// </summary>
	public class WeatherModel
	{
		public WeatherModel(DailyForecastData daily, HourlyForecastData hourly)
		{
			Daily = daily;
			Hourly = hourly;
		}

		public DailyForecastData Daily { get; set; }

		public HourlyForecastData Hourly { get; set; }
	}
}
