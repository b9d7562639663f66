using System.Net.Http;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    public static class WebApiExtensions
    {
        /// <summary>
        /// Sends a GET request and gives the raw response, for callers that read the JSON themselves.
        /// </summary>
        public static async Task<HttpResponseMessage> GetRequestResponse(this IWebApi api, string route)
        {
            // Only Content is filled and StatusCode keeps its default of OK. Disposing the
            // response also disposes the stream.
            return new HttpResponseMessage { Content = new StreamContent(await api.GetStreamAsync(route)) };
        }
    }
}
