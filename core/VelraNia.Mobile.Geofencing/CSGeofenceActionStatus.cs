/*
 * Immutable result of a geofence service call, carrying an error flag, a message and the
 * ActionType it reports.
 */
using System;

namespace VelraNia.Mobile.Geofencing
{
	public class CSGeofenceActionStatus
	{
		public bool HasError { get; }

		public string Message { get; }

		public ActionType Action { get; }

		public string Key { get; }

		public CSGeofenceActionStatus(bool isError, string message, ActionType type)
		{
			HasError = isError;
			Message = message;
			Action = type;
		}
	}
}
