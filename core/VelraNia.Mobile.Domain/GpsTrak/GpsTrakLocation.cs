/*
 * Location reading that is one of two things. It is either a real fix built from coordinates, with
 * status Ok or MockLocationDetected, or an error placeholder holding a status and the current UTC
 * time. Validity combines a coordinate check made through Location with the error flag.
 */
using System;

namespace VelraNia.Mobile.Domain.GpsTrak
{
    public class GpsTrakLocation
    {
        /// <summary>
        /// Each read builds a new instance, so two reads never return the same reference. These
        /// error values have zero latitude, longitude and accuracy.
        /// </summary>
        public static GpsTrakLocation NotAvailable => new GpsTrakLocation(LocationStatus.NotAvailable);

        public static GpsTrakLocation NotEnabled => new GpsTrakLocation(LocationStatus.NotEnabled);

        public static GpsTrakLocation NotPermitted => new GpsTrakLocation(LocationStatus.NotPermitted);

        public double Latitude { get; }

        public double Longitude { get; }

        public double Accuracy { get; }

        public DateTime TimeStamp { get; }

        public LocationStatus Status { get; }

        public bool HasError { get; }

        public bool HasValidCoordinates => CheckIsValidLocation();

        public GpsTrakLocation(double lat, double lon, double accuracy, DateTime timeStamp, bool isMocked)
        {
            Latitude = lat;
            Longitude = lon;
            Accuracy = accuracy;
            TimeStamp = timeStamp;

            // A mocked fix still has HasError false, so HasValidCoordinates can be true for it.
            // Only Status tells it apart from an Ok fix.
            Status = isMocked ? LocationStatus.MockLocationDetected : LocationStatus.Ok;
            HasError = false;
        }

        /// <summary>
        /// The private error constructor leaves the coordinates at 0 and sets HasError, so
        /// HasValidCoordinates is always false for these instances.
        /// </summary>
        GpsTrakLocation(LocationStatus status)
        {
            TimeStamp = DateTime.UtcNow;
            Status = status;
            HasError = true;
        }

        /// <summary>
        /// Builds a new Location from the three values on every call. It returns true only when
        /// that check passes and there is no error.
        /// </summary>
        bool CheckIsValidLocation()
        {
            var clientLocation = new Location(Latitude, Longitude, Accuracy);
            return clientLocation.HasValidCoordinates && !HasError;
        }

        public enum LocationStatus
        {
            Ok = 0,
            NotPermitted = 1,
            NotEnabled = 2,
            NotAvailable = 3,
            MockLocationDetected = 4,
            Error = 5,
            FromCache = 6,
            NotCollected = 7,
            Invalid = 8,
            Valid = Ok,
            Unavailable = NotAvailable,
            BadHardware = NotAvailable
        }
    }
}
