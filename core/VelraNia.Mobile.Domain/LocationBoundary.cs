/*
 * Describes a rectangular area by its top-left and bottom-right Locations and derives the area's
 * span and midpoint.
 */
namespace VelraNia.Mobile.Domain
{
    public class LocationBoundary
    {
        public static readonly Location NullIsland = new Location(0, 0, 0);

        public Location? TopLeft { get; set; }

        public Location? BottomRight { get; set; }

        public Location? Center { 
            get
            {
                // With both corners missing this returns the shared NullIsland instance, and with
                // one missing it returns the other corner. Otherwise it steps half the span from
                // TopLeft: (10, 20) and (6, 26) give Distance (4, 6) and Center (8, 23).
                if(TopLeft is null && BottomRight is null)
                    return NullIsland;
                
                if (TopLeft is null)
                    return BottomRight;

                if (BottomRight is null)
                    return TopLeft;

                var distance = Distance!;
            
                return new Location(TopLeft.Latitude - (distance.Latitude / 2), TopLeft.Longitude + (distance.Longitude / 2), distance.Accuracy);
            }
        }

        public Location? Distance { 
            get
            {
                // A missing corner yields a new zero Location. Otherwise the latitude span is top
                // minus bottom, the longitude span is right minus left, and accuracy is the
                // average of the two corners.
                if(TopLeft is null || BottomRight is null)
                    return new Location(0, 0, 0);
                
                return new Location(TopLeft.Latitude - BottomRight.Latitude, BottomRight.Longitude - TopLeft.Longitude, (TopLeft.Accuracy + BottomRight.Accuracy) / 2);
            }
        }

        public LocationBoundary(Location? topLeft, Location? bottomRight) 
        { 
            TopLeft = topLeft; 
            BottomRight = bottomRight; 
        }
    }
}
