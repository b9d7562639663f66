using System.Collections.Generic;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Geofencing
{
	public class GeofenceComparer : IEqualityComparer<GeofenceModel>
	{
		/// <summary>
		/// Two geofences match when identifiers agree, or when latitude, longitude and radius all
		/// agree exactly.
		/// </summary>
		public bool Equals(GeofenceModel x, GeofenceModel y)
		{
			return x.Identifier == y.Identifier || (x.Longitude == y.Longitude && x.Latitude == y.Latitude && x.Radius == y.Radius);
		}

		public int GetHashCode(GeofenceModel obj)
		{
			// Equality matches on identifier or on location, so no field-based hash can stay consistent with it.
			return 0;
		}
	}
}
