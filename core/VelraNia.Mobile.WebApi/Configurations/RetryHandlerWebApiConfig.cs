/*
 * Configuration that always turns keep-alive on and wraps a Deflate and GZip decompressing
 * HttpClientHandler in RetryDelegatingHandler, which then passes each request to that inner
 * handler.
 */
using System.Net;
using System.Net.Http;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.WebApi.Configurations
{
  public class RetryHandlerWebApiConfig: BaseWebApiConfig
  {
    public RetryHandlerWebApiConfig(Configuration configuration, IRequestHeaders requestHeaders)
    : base(configuration, requestHeaders, true)
    {
      var innerHandler = new HttpClientHandler
      {
        AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip,
      };

      MessageHandler = new RetryDelegatingHandler(innerHandler);
    }
  }
}
