/*
 * One selectable answer to a question, linked by QuestionId, with an Order value for sorting.
 */
namespace VelraNia.Mobile.Models.Attestation
{
	public class ChoiceModel
	{
		public int Id { get; set; }

		public int QuestionId { get; set; }

		public string DisplayText { get; set; }

		public int Order { get; set; }
	}
}
