/*
 * A survey question with sync fields from BaseSyncModel, its response type and the ChoiceModel
 * options that belong to it.
 */
using System.Collections.Generic;

namespace VelraNia.Mobile.Models.Attestation
{
	public class QuestionModel : BaseSyncModel
	{
		public	int Id { get; set; }

		public string DisplayText { get; set; }

		public QuestionResponseType ResponseType { get; set; }

		public IEnumerable<ChoiceModel> Choices { get; set; }
	}
}
