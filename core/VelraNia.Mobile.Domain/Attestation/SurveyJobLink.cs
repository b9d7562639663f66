/*
 * Stored link row that pairs a survey id with a job id under an auto-numbered key.
 */
using SQLite.Net.Attributes;

namespace VelraNia.Mobile.Domain.Attestation
{
    public class SurveyJobLink
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }

        public int SurveyId { get; set; }

        public int JobId { get; set; }
    }
}
