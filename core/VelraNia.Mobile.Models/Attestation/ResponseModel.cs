/*
 * One answer to a question; ChoiceId is nullable, so an answer may carry only Text.
 */
namespace VelraNia.Mobile.Models.Attestation
{
	public class ResponseModel
	{
		public int QuestionId { get; set; }

		public int? ChoiceId { get; set; }

		public string Text { get; set; }
	}
}
