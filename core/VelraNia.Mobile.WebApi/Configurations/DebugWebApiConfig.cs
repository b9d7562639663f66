/*
 * Configuration whose message handler is a plain HttpClientHandler that decompresses Deflate and
 * GZip responses, with keep-alive left to the caller.
 */
using System.Net;
using System.Net.Http;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.WebApi.Configurations
{
  public class DebugWebApiConfig : BaseWebApiConfig
  {
    public DebugWebApiConfig(Configuration configuration, IRequestHeaders requestHeaders, bool keepAlive)
    : base(configuration, requestHeaders, keepAlive)
    {
      MessageHandler = new HttpClientHandler
      {
        AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip,
      };
    }
  }
}
