using System;

namespace VelraNia.Mobile.Geofencing
{
	public class CSGeofenceManager
	{
		static ICSGeofenceService _service;

		/// <summary>
		/// The the current geofence service
		/// </summary>
		public static ICSGeofenceService Service
		{
			get
			{
				// Fails fast instead of returning null, so UseService must run before any Service
				// access.
				if (_service == null)
				{
					throw new InvalidOperationException("CSGeofenceService not set!\r\nPlease specify an implementation using the 'UseService' static method before invoking any instace methods.");
				}
				return _service;
			}
			private set { _service = value; }
		}

		/// <summary>
		/// Private constructor: the manager is used only through its static members.
		/// </summary>
		CSGeofenceManager() { }

		/// <summary>
		/// Assigns the service implementation to the manager geofence class
		/// </summary>
		/// <param name="service">Service.</param>
		public static void UseService(ICSGeofenceService service)
		{
			// Null is accepted here; the next Service read then throws.
			Service = service;
		}
	}
}
