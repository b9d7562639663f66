using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Domain
{
    public class Location
    {
        public Location()
        {
        }

        public Location(PositionStatus geolocationStatus)
        {
            GeolocationStatus = geolocationStatus;
        }

        public Location(double latitude, double longitude, double accuracy)
        {
            Latitude = latitude;
            Longitude = longitude;
            Accuracy = accuracy;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Accuracy { get; set; }

        public PositionStatus GeolocationStatus { get; set; }

        /// <summary>
        /// 0,0 is treated as unset, and the bounds are inclusive. NaN fails the range checks, so it
        /// is invalid. Accuracy is not checked.
        /// </summary>
        public bool HasValidCoordinates
        {
            get
            {
                return !(Latitude == 0 && Longitude == 0)
                    && Latitude >= -90 && Latitude <= 90
                    && Longitude >= -180 && Longitude <= 180;
            }
        }
    }
}
