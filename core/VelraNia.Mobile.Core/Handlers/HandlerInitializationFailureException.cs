using System;

namespace VelraNia.Mobile.Core.Handlers
{
	/// <summary>
	/// The HandlerInitializationFailureException class
	/// </summary>
	public class HandlerInitializationFailureException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="HandlerInitializationFailureException"/> class.
		/// </summary>
		/// <param name="handlerType">Type of the handler.</param>
		/// <param name="innerException">The inner exception.</param>
		public HandlerInitializationFailureException(Type handlerType, Exception innerException) : base($"{handlerType.FullName} initialization failed", innerException)
		{
		}
	}
}
