/*
 * Converts between survey question entities and models by copying QuestionId, Order and
 * IsResponseRequired.
 */
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Models.Attestation;

namespace VelraNia.Mobile.Core.Attestation
{
    public class SurveyQuestionDomainMapper : IDomainMapper<SurveyQuestion, SurveyQuestionModel>
    {
        public SurveyQuestion MapToEntity(SurveyQuestionModel model)
        {
            // Neither Id nor the attached Question is set on the new entity, so its link to a
            // stored Question rests on QuestionId alone.
            var surveyQuestion = new SurveyQuestion
            {
                QuestionId = model.QuestionId,
                Order = model.Order,
                IsResponseRequired = model.IsResponseRequired
            };
            return surveyQuestion;
        }

        public SurveyQuestionModel MapToModel(SurveyQuestion entity)
        {
            var surveyQuestionModel = new SurveyQuestionModel
            {
                QuestionId = entity.QuestionId,
                Order = entity.Order,
                IsResponseRequired = entity.IsResponseRequired
            };
            return surveyQuestionModel;
        }
    }
}
