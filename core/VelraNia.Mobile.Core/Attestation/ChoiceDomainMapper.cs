/*
 * Copies Id, QuestionId, DisplayText and Order between the Choice entity and ChoiceModel in both
 * directions, building a new object on each call.
 */
using VelraNia.Mobile.Models.Attestation;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Services.Mapping;

namespace VelraNia.Mobile.Core.Attestation
{
	public class ChoiceDomainMapper : IDomainMapper<Choice, ChoiceModel>
	{
		public Choice MapToEntity(ChoiceModel model)
		{
			return new Choice
			{
				Id = model.Id,
				QuestionId = model.QuestionId,
				DisplayText = model.DisplayText,
				Order = model.Order
			};
		}


		public ChoiceModel MapToModel(Choice entity)
		{
			return new ChoiceModel
			{
				Id = entity.Id,
				QuestionId = entity.QuestionId,
				DisplayText = entity.DisplayText,
				Order = entity.Order
			};
		}
	}
}
