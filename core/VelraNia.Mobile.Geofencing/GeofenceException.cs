using System;

namespace VelraNia.Mobile.Geofencing
{
	/// <summary>
	/// Geofence exception.
	/// </summary>
	public class GeofenceException : Exception
	{
		/// <param name="message">Message.</param>
		public GeofenceException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:VelraNia.Mobile.Geofencing.GeofenceException"/> class.
		/// </summary>
		public GeofenceException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
