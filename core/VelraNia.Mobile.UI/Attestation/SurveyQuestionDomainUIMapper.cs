/*
 * Builds UI questions from survey questions. It copies the question id, display text, response
 * type, order and required flag, and sends the question's choices through the injected choice
 * mapper to get single-select items. Mapping a UI question back to a survey question is not
 * supported and throws.
 */
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Extensions;
using VelraNia.Mobile.Services.Mapping;
using VelraNia.Mobile.UI.Attestation.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.UI.Attestation
{
    public class SurveyQuestionDomainUIMapper : IDomainMapper<SurveyQuestion, UIQuestion>
    {
        private readonly IDomainMapper<Choice, SingleSelectItem> _choiceMapper;
        public SurveyQuestionDomainUIMapper(IDomainMapper<Choice, SingleSelectItem> choiceMapper)
        {
            _choiceMapper = choiceMapper;
        }

        SurveyQuestion IDomainMapper<SurveyQuestion, UIQuestion>.MapToEntity(UIQuestion model)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reachable only through IDomainMapper; entity.Question must be non-null because its
        /// members are read directly.
        /// </summary>
        UIQuestion IDomainMapper<SurveyQuestion, UIQuestion>.MapToModel(SurveyQuestion entity)
        {
            var items = GetItems(entity.Question.Choices);
            return new UIQuestion(entity.QuestionId,
                                  entity.Question.DisplayText,
                                  entity.Question.ResponseType,
                                  entity.Order,
                                  entity.IsResponseRequired,
                                  items);
        }

        /// <summary>
        /// When IsNullOrEmpty reports true, an empty array is returned; otherwise each choice is
        /// mapped in order into a new array.
        /// </summary>
        private SingleSelectItem[] GetItems(IEnumerable<Choice> choices)
        {
            if(choices.IsNullOrEmpty())
            {
                return new SingleSelectItem[0];
            }
            return choices.Select(_choiceMapper.MapToModel).ToArray();
        }
    }
}
