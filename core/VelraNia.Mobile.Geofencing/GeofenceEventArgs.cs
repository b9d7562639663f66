/*
 * Error event payload that always wraps the cause in a GeofenceException: a string becomes its
 * message, and an exception becomes its inner exception.
 */
using System;

namespace VelraNia.Mobile.Geofencing
{
	public class GeofenceErrorEventArgs : EventArgs
	{
		public GeofenceException Exception { get; }

		public GeofenceErrorEventArgs(string error)
		{
			Exception = new GeofenceException(error);
		}

		public GeofenceErrorEventArgs(Exception e)
		{
			Exception = new GeofenceException("An error has occurred from geofence. View the inner exception for more details", e);
		}
	}
}
