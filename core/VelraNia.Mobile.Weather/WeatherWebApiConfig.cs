/*
 * Supplies IWebApiConfig settings for the forecast endpoint: a retrying, decompressing message
 * handler created once per instance, custom request headers, and keep-alive switched off.
 */
using VelraNia.Mobile.WebApi;
using VelraNia.Mobile.WebApi.Configurations;
using System.Net.Http;

namespace VelraNia.Mobile.Weather
{
    internal class WeatherWebApiConfig : IWebApiConfig
    {
        internal WeatherWebApiConfig()
        {
            var handler = new HttpClientHandler { AutomaticDecompression = System.Net.DecompressionMethods.Deflate | System.Net.DecompressionMethods.GZip };
            MessageHandler = new RetryDelegatingHandler(handler);             
            RequestHeaders = new CSRequestHeaders();
        }

        public string BaseRoute => "https://api.darksky.net/forecast/";      

        public HttpMessageHandler MessageHandler { get; }

        public bool KeepAlive => false;

        public IRequestHeaders RequestHeaders { get; }
    }
}
