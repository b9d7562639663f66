/*
 * Signals invalid app configuration, such as an env value with no matching environment.
 */
using System;

namespace VelraNia.Mobile.Domain
{
  public class ConfigurationException : Exception
  {
    public ConfigurationException(string message) : base(message)
    {

    }
  }
}
