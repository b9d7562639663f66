/*
 * Holds the result of a location request, which is either a position with a timestamp or an error
 * status. The success constructor also writes the chosen status onto the position model, so the
 * result and the model agree.
 */
using VelraNia.Mobile.Models;
using System;

namespace VelraNia.Mobile.Helpers
{
    /// <summary>
    /// Represents a GeoLocation request result.  This should either have a Position or an Error.
    /// </summary>
    public class GeoLocation
    {
        #region Static Instances

        /// <summary>
        /// Each access builds a new instance rather than returning a shared one, so the error
        /// timestamp is taken at that moment.
        /// </summary>
        public static GeoLocation NotAvailable => new GeoLocation(PositionStatus.NotAvailable);

        public static GeoLocation NotEnabled => new GeoLocation(PositionStatus.NotEnabled);

        public static GeoLocation NotPermitted => new GeoLocation(PositionStatus.NotPermitted);

        #endregion Static Instances

        public bool HasError { get; }
        public PositionStatus Status { get; }
        public PositionModel Position { get; }
        public DateTime TimeStamp { get; }

        #region Constructors

        /// <summary>
        /// The position must not be null because its PositionStatus is set here. isMock selects
        /// Mock instead of Available.
        /// </summary>
        internal GeoLocation(PositionModel position, DateTime timeStamp, bool isMock)
        {
            HasError = false;
            Position = position;
            TimeStamp = timeStamp;

            if(isMock)
                Status = Position.PositionStatus = PositionStatus.Mock;
            else
                Status = Position.PositionStatus = PositionStatus.Available;
        }

        internal GeoLocation(PositionStatus status)
        {
            HasError = true;
            Status = status;
            // Error results carry the UTC time they were created, while success results keep the
            // timestamp the caller passes.
            TimeStamp = DateTime.UtcNow;
        }

        #endregion Constructors
    }
}
