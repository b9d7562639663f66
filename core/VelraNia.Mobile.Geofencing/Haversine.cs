/*
 * Computes the great-circle distance in kilometres between two latitude/longitude points given in
 * degrees, using the haversine formula on a sphere of radius R.
 */
using System;

namespace VelraNia.Mobile.Geofencing
{
	public class Haversine
	{
		private const double R = 6372.8; // In kilometers

		public static double CalculateDistanceKm(double lat1, double lon1, double lat2, double lon2)
		{
			double dLat = ToRadians(lat2 - lat1);
			double dLon = ToRadians(lon2 - lon1);
			lat1 = ToRadians(lat1);
			lat2 = ToRadians(lat2);

			var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
					Math.Sin(dLon / 2) * Math.Sin(dLon / 2) * Math.Cos(lat1) * Math.Cos(lat2);

			// The value a is the squared half-chord, and 2R·asin(√a) turns it into arc length; for
			// example, one degree of latitude gives about 111.2 km.
			return 2 * R * Math.Asin(Math.Sqrt(a));
		}

		private static double ToRadians(double angle)
		{
			return (Math.PI * angle / 180.0);
		}
	}
}
