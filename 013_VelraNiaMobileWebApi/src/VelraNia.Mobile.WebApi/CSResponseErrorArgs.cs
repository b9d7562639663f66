using System;

namespace VelraNia.Mobile.Models
{
  /// <summary>
  /// The arguments of <see cref="VelraNia.Mobile.WebApi.IWebApi.OnUnauthorized"/>.
  /// </summary>
  public class CSResponseErrorArgs : EventArgs
  {
  }
}
