namespace VelraNia.Mobile.Weather
{
    internal class HourlyDataModel
    {
        /// <summary>
        /// This is in Unix seconds; Forecast adds it to the epoch.
        /// </summary>
        public long Time { get; set; }

        public string Summary { get; set; }

        public string Icon { get; set; }

        public double Temperature { get; set; }

        public double ApparentTemperature { get; set; }
    }
}
