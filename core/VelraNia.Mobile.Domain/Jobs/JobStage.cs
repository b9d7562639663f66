/*
 * Stored job stage row keyed by JobStageId.
 */
using SQLite.Net.Attributes;

namespace VelraNia.Mobile.Domain.Jobs
{
    public class JobStage : IDataAccessCompare<JobStage>
    {
        [PrimaryKey]
        public int JobStageId { get; set; }

        public int CompanyId { get; set; }

        public string Name { get; set; }

        public int Order { get; set; }

        /// <summary>
        /// Compares company, name and order, and returns true on any mismatch. Name is compared
        /// ordinally and case-sensitively, and a null argument throws.
        /// </summary>
        public bool AreDifferent(JobStage data)
        {
            if (CompanyId != data.CompanyId || Name != data.Name || Order != data.Order)
                return true;

            return false;
        }
    }
}
