/*
 * A survey definition with sync fields, its questions linked through SurveyQuestionModel, its job
 * and group links as plain ints, and the AssignedToEveryone and DisplayOnSwitch flags.
 */
using System.Collections.Generic;

namespace VelraNia.Mobile.Models.Attestation
{
	public class SurveyModel : BaseSyncModel
	{
		public int SurveyId { get; set; }

		public bool AssignedToEveryone { get; set; }

		public bool DisplayOnSwitch { get; set; }

		public IEnumerable<SurveyQuestionModel> QuestionLinks { get; set; }

		public IEnumerable<int> JobLinks { get; set; }

		public IEnumerable<int> GroupLinks { get; set; }
	}
}
