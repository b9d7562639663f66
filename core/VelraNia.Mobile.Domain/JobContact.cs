/*
 * Row linking a contact to a job, with IsSynced and IsDeleted flags kept for each link.
 */
using VelraNia.Mobile.Storage;

namespace VelraNia.Mobile.Domain
{
    public class JobContact
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public int JobId { get; set; }

        public int ContactId { get; set; }

        public bool IsSynced { get; set; }

        public bool IsDeleted { get; set; }
    }
}
