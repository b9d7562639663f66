/*
 * One row pairing a job id with a group id, under its own key.
 */
namespace VelraNia.Mobile.Domain
{
    public class JobRestrictionGroup
    {
        [PrimaryKey]
        [AutoIncrement]
        public int JobRestrictionGroupId { get; set; }
        public int JobId { get; set; }
        public int GroupId { get; set; }
    }
}
