/*
 * Shared base for web API configurations: the constructor checks and stores the base route,
 * request headers and keep-alive flag. Subclasses then assign MessageHandler in their own
 * constructors, since its setter is protected.
 */
using System;
using System.Net.Http;
using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.WebApi.Configurations
{
  public abstract class BaseWebApiConfig : IWebApiConfig
  {
    public string BaseRoute { get; }

    public HttpMessageHandler MessageHandler { get; protected set; }

    public bool KeepAlive { get; }

    public IRequestHeaders RequestHeaders { get; }

    protected BaseWebApiConfig(Configuration configuration, IRequestHeaders requestHeaders, bool keepAlive)
    {
      // The null-conditional catches both a missing Environment and a missing route, while a null
      // configuration itself throws NullReferenceException here.
      if (configuration.Environment?.ApiBaseRoute == null)
        throw new ArgumentNullException("Api Base Route cannot be null");

      BaseRoute = configuration.Environment.ApiBaseRoute;
      RequestHeaders = requestHeaders;
      KeepAlive = keepAlive;
    }
  }
}
