/*
 * Serializable exception type that only passes a caller-supplied message to the base Exception.
 */
using System;

namespace VelraNia.Mobile.UI.Exceptions
{
    [Serializable]
    public class InvalidEmailFormatException : Exception
    {
        public InvalidEmailFormatException(string message)
            : base(message)
        {
        }
    }
}
