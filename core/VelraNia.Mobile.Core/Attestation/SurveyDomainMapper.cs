/*
 * Converts surveys between entity and model form. Groups and jobs are reduced to ID lists on the
 * model side and rebuilt as ID-only stubs on the entity side. Each question goes through the
 * injected survey question mapper in both directions. The two directions treat empty collections
 * differently, so a round trip need not return identical collections.
 */
using System.Linq;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.Models.Attestation;

namespace VelraNia.Mobile.Core.Attestation
{
    public class SurveyDomainMapper : IDomainMapper<Survey, SurveyModel>
    {
        private readonly IDomainMapper<SurveyQuestion, SurveyQuestionModel> _surveyQuestionDomainMapper;

        public SurveyDomainMapper(
            IDomainMapper<SurveyQuestion, SurveyQuestionModel> surveyQuestionDomainMapper)
        {
            _surveyQuestionDomainMapper = surveyQuestionDomainMapper;
        }

        public Survey MapToEntity(SurveyModel model)
        {
            // Group, job and question links that are null or empty become empty lists, never null.
            // Each group and job is a new object holding only its ID, with none of its other data.
            var survey = new Survey
            {
                Id = model.SurveyId,
                AssignedToEveryone = model.AssignedToEveryone,
                DisplayOnSwitch = model.DisplayOnSwitch,
                Groups = model.GroupLinks.IsNullOrEmpty()
                    ? new System.Collections.Generic.List<Domain.Group>()
                    :
                    model.GroupLinks.Select(a => new Domain.Group {GroupId = a}).ToList(),
                Jobs = model.JobLinks.IsNullOrEmpty()
                    ? new System.Collections.Generic.List<Job>()
                    :
                    model.JobLinks.Select(a => new Job {JobId = a}).ToList(),
                Questions = model.QuestionLinks.IsNullOrEmpty() ? new System.Collections.Generic.List<SurveyQuestion>() : model.QuestionLinks.Select(a => _surveyQuestionDomainMapper.MapToEntity(a)).EmptyIfNull().ToList()
            };
            return survey;
        }

        public SurveyModel MapToModel(Survey entity)
        {
            // Null or empty entity collections become null links here. An entity whose collections
            // start null therefore comes back with empty lists after a round trip. The links are
            // deferred Select projections, so they read the entity's collections when enumerated,
            // not at mapping time.
            var surveyModel = new SurveyModel
            {
                SurveyId = entity.Id,
                AssignedToEveryone = entity.AssignedToEveryone,
                DisplayOnSwitch = entity.DisplayOnSwitch,
                GroupLinks = entity.Groups.IsNullOrEmpty() ? null : entity.Groups.Select(a => a.GroupId),
                JobLinks =
                    entity.Jobs.IsNullOrEmpty() ? null : entity.Jobs.Select(a => a.JobId),
                QuestionLinks = entity.Questions.IsNullOrEmpty() ? null : entity.Questions.Select(a => _surveyQuestionDomainMapper.MapToModel(a))
            };
            return surveyModel;
        }
    }
}
