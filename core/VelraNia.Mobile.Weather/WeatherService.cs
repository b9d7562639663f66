/*
 * Fetches a forecast over HTTP for given coordinates and wraps the outcome in a ResponsePackage.
 * Each call builds its own decompressing handler and a client behind RetryDelegatingHandler. It
 * requests JSON that leaves out several sections, deserializes it with camel-case names into
 * CompositeDataModel, and hands the result to Forecast.
 */
using VelraNia.Mobile.WebApi;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Weather
{ 
    public class WeatherService : IWeatherService
    {
        #region Constants & Variables

        private const string Key = "YOUR_DARKSKY_API_KEY";
        private const string Route = "https://api.darksky.net/forecast/";           

        private readonly string _route;

        #endregion

        /// <summary>
        /// The route must end with a slash, because the key is appended to it directly.
        /// </summary>
        public WeatherService(string route = Route)
        {
            _route = route;
        }

        #region IWeatherService Methods
        
        public async Task<ResponsePackage<Forecast>> GetForcastAsync(double lat, double lon)
        {
            try
            {
                using (var handler = new HttpClientHandler { AutomaticDecompression = System.Net.DecompressionMethods.Deflate | System.Net.DecompressionMethods.GZip })
                using (var client = new HttpClient(new RetryDelegatingHandler(handler), disposeHandler: true))
                {
                    // Invariant formatting keeps a dot as the decimal separator in every culture,
                    // giving "52.5,13.4" rather than "52,5,13,4".
                    var uri = FormattableString.Invariant($"{_route}{Key}/{lat},{lon}?exclude=flags,alerts,minutely,currently");
                    
                    string contents = await client.GetStringAsync(uri);

                    var forecast = new Forecast(JsonConvert.DeserializeObject<CompositeDataModel>(contents, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() }));
                    
                    return ResponsePackage<Forecast>.Success(forecast);
                }
            }
            catch(Exception)
            {                
                // Any exception, whether from the network, JSON parsing or Forecast construction,
                // becomes a detail-free Failure.
                return ResponsePackage<Forecast>.Failure();
            }                          
        }        

        #endregion
    }
}
