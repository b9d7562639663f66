/*
 * Defines an exception type that carries only a message supplied by the caller.
 */
using System;

namespace VelraNia.Mobile.Extensions
{
    public class InvalidEmailFormatException : Exception
    {
        public InvalidEmailFormatException(string message) : base(message) { }
    }
}
