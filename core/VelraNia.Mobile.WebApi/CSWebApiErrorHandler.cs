/*
 * Delegate type for callbacks that receive the web API instance together with its response error
 * arguments.
 */
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi
{
  public delegate void CSWebApiErrorHandler(IWebApi api, CSResponseErrorArgs args);
}
