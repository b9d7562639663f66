/*
 * A GPS fix with accuracy and a status, and a check for whether it can be used.
 */
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Models
{
    public class PositionModel
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
        public PositionStatus PositionStatus { get; set; }
        /// <summary>
        /// Needs status Ok and both coordinates non-zero, so a fix exactly on the equator or the
        /// prime meridian counts as invalid.
        /// </summary>
        public bool IsValid()
        {
            return this.PositionStatus == PositionStatus.Ok &&
                this.Latitude != 0 &&
                this.Longitude != 0;
        }
    }
}
