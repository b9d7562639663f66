using System.Collections.Generic;

namespace VelraNia.Mobile.Geofencing
{
	/// <summary>
	/// BadKeys keeps the failing keys next to the message.
	/// </summary>
	public class GeofenceRefreshException : GeofenceException
	{
		IEnumerable<string> BadKeys { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="T:VelraNia.Mobile.Geofencing.GeofenceRefreshException"/> class.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="badKeys">Bad keys.</param>
		public GeofenceRefreshException(string message, IEnumerable<string> badKeys) : base(message)
		{
			// Stored as given; a lazy sequence is not enumerated here.
			BadKeys = badKeys;
		}
	}
}
