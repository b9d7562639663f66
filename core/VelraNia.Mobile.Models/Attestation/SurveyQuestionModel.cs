/*
 * Links a question into a survey, with its position and whether an answer is required.
 */
namespace VelraNia.Mobile.Models.Attestation
{
	public class SurveyQuestionModel
	{
		public int QuestionId { get; set; }

		public bool IsResponseRequired { get; set; }

		public int Order { get; set; }
	}
}
