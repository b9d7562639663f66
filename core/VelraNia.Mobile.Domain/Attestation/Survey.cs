/*
 * Stored survey row with two flags. Its group, job and question lists are not stored columns and
 * each starts as an empty list.
 */
using System.Collections.Generic;
using SQLite.Net.Attributes;

namespace VelraNia.Mobile.Domain.Attestation
{
    public class Survey : IDataAccessCompare<Survey>
    {
        [PrimaryKey]
        public int Id { get; set; }

        public bool AssignedToEveryone { get; set; }

        public bool DisplayOnSwitch { get; set; }

        [Ignore]
        public List<Group> Groups { get; set; } = new List<Group>();

        [Ignore]
        public List<Job> Jobs { get; set; } = new List<Job>();

        [Ignore]
        public List<SurveyQuestion> Questions { get; set; } = new List<SurveyQuestion>();

        /// <summary>
        /// Compares only the two flags. Groups, Jobs and Questions are not checked, so a change to
        /// a list alone reports no difference.
        /// </summary>
        public bool AreDifferent(Survey data)
        {
            if (this.AssignedToEveryone != data.AssignedToEveryone ||
                this.DisplayOnSwitch != data.DisplayOnSwitch)
                return true;

            return false;
        }
    }
}
