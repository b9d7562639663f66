/*
 * Stored choice row keyed by Id. QuestionId links it to a question, and Order gives its position.
 */
using SQLite.Net.Attributes;

namespace VelraNia.Mobile.Domain.Attestation
{
    public class Choice : IDataAccessCompare<Choice>
    {
        [PrimaryKey]
        public int Id { get; set; }

        public int QuestionId { get; set; }

        public string DisplayText { get; set; }

        public int Order { get; set; }

        /// <summary>
        /// Compares every field except Id and returns true on any mismatch. A null argument throws.
        /// </summary>
        public bool AreDifferent(Choice data)
        {
            if (QuestionId != data.QuestionId || DisplayText != data.DisplayText || Order != data.Order)
                return true;

            return false;
        }
    }
}
