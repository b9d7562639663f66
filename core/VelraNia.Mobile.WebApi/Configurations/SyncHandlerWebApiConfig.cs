/*
 * Configuration with keep-alive always off and a plain HttpClientHandler that decompresses Deflate
 * and GZip responses, with no retry wrapping.
 */
using System.Net;
using System.Net.Http;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.WebApi.Configurations
{
  public class SyncHandlerWebApiConfig : BaseWebApiConfig
  {
    public SyncHandlerWebApiConfig(Configuration config, IRequestHeaders requestHeaders)
    : base(config, requestHeaders, false)
    {
      MessageHandler = new HttpClientHandler
      {
        AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip,
      };
    }
  }
}
