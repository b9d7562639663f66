/*
 * Exception that carries only a message, passed on to Exception.
 */
using System;

namespace VelraNia.Mobile.Domain
{
    public class GeocoderException : Exception
    {
        public GeocoderException(string message) : base(message) { }
    }
}
