/*
 * Describes a circular region by center and radius, with enter and exit action flags. It is keyed
 * by a string Identifier in the table "Geofence".
 */
using VelraNia.Mobile.Storage;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Domain
{
    [Table("Geofence")]
    public class Geofence : IDataAccessCompare<Geofence>
    {
        [PrimaryKey]
        public string Identifier { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Radius { get; set; }

        public int EnterActionsInt { get; set; }

        public int ExitActionsInt { get; set; }

        /// <summary>
        /// Both flag sets are held as ints in EnterActionsInt and ExitActionsInt; these properties
        /// only cast.
        /// </summary>
        [Ignore]
        public CSRegionActionFlags EnterActionFlags
        {
            get { return (CSRegionActionFlags)this.EnterActionsInt; }
            set { this.EnterActionsInt = (int)value; }
        }

        [Ignore]
        public CSRegionActionFlags ExitActionFlags
        {
            get { return (CSRegionActionFlags)this.ExitActionsInt; }
            set { this.ExitActionsInt = (int)value; }
        }

        /// <summary>
        /// Coordinates and radius use exact double comparison, so any change, however small,
        /// counts. Identifier is not compared.
        /// </summary>
        public bool AreDifferent(Geofence data)
        {
            if (this.Latitude != data.Latitude ||
                this.Longitude != data.Longitude ||
                this.Radius != data.Radius ||
                this.EnterActionsInt != data.EnterActionsInt ||
                this.ExitActionsInt != data.ExitActionsInt)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the identifier for a job's geofence; for example, job 42 gives "job_42".
        /// </summary>
        public static string GeoFenceJobIdentifier(int jobId)
        {
            return $"job_{jobId}";
        }
    }
}
