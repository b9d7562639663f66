/*
 * Converts between the survey Choice entity and the SingleSelectItem UI model, field for field in
 * both directions, with Ordinal and Order mapping to each other.
 */
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.UI.Attestation.Models;

namespace VelraNia.Mobile.Core.Attestation
{
    public class ChoiceDomainUIMapper : IDomainMapper<Choice, SingleSelectItem>
    {
        /// <summary>
        /// Explicit interface implementation, so the method can only be called through an
        /// IDomainMapper reference.
        /// </summary>
        Choice IDomainMapper<Choice, SingleSelectItem>.MapToEntity(SingleSelectItem model)
        {
            return new Choice
            {
                Id = model.Id,
                DisplayText = model.DisplayText,
                Order = model.Ordinal,
                QuestionId = model.QuestionId
            };
        }

        SingleSelectItem IDomainMapper<Choice, SingleSelectItem>.MapToModel(Choice entity)
        {
            return new SingleSelectItem(
                entity.Id,
                entity.QuestionId,
                entity.DisplayText,
                entity.Order);
        }
    }
}
