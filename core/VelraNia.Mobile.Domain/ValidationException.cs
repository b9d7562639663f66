/*
 * Exception whose message is the given error text.
 */
using System;

namespace VelraNia.Mobile.Domain
{
    public class ValidationException : Exception
    {
		public ValidationException (string error) : base (error)
		{
		}
    }
}
