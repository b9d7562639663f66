/*
 * Stored row that places a question in a survey, with an order and a required-response flag. The
 * attached Question object is not a stored column.
 */
using SQLite.Net.Attributes;

namespace VelraNia.Mobile.Domain.Attestation
{
    public class SurveyQuestion : IDataAccessCompare<SurveyQuestion>
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public int SurveyId { get; set; }

        public int QuestionId { get; set; }

        public int Order { get; set; }

        public bool IsResponseRequired { get; set; }

        [Ignore]
        public Question Question { get; set; }

        /// <summary>
        /// Compares every stored field except Id and returns true on any mismatch. The Question
        /// object is not compared.
        /// </summary>
        public bool AreDifferent(SurveyQuestion data)
        {
            if (SurveyId != data.SurveyId ||
                QuestionId != data.QuestionId ||
                Order != data.Order ||
                IsResponseRequired != data.IsResponseRequired)
                return true;

            return false;
        }
    }
}
