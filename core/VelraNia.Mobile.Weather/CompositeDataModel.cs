/*
 * Plain data holder pairing a numeric offset and a time zone name with hourly and daily record
 * collections, each wrapped in its own set object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VelraNia.Mobile.Weather
{
    internal class CompositeDataModel    
    {
        public double Offset { get; set; }

        public string TimeZone { get; set; }

        public HourlyDataModelSet Hourly { get; set; }

        public DailyDataModelSet Daily { get; set; }

        /// <summary>
        /// Hourly records sit one level down, under Data, rather than directly in Hourly.
        /// </summary>
        public class HourlyDataModelSet
        {
            public IEnumerable<HourlyDataModel> Data { get; set; }
        }

        public class DailyDataModelSet
        {
            public IEnumerable<DailyDataModel> Data { get; set; }
        }
    }
}
