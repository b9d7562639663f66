/*
 * Converts questions between entity and model, handing each choice to the injected choice mapper
 * and casting ResponseType to the other side's type.
 */
using System.Linq;
using System.Collections.Generic;


using VelraNia.Mobile.Models.Attestation;
using VelraNia.Mobile.Domain.Attestation;
using VelraNia.Mobile.Services.Mapping;


namespace VelraNia.Mobile.Core.Attestation
{
	public class QuestionDomainMapper : IDomainMapper<Question, QuestionModel>
	{
		private readonly IDomainMapper<Choice, ChoiceModel> _choiceDomainMapper;
		public QuestionDomainMapper(IDomainMapper<Choice, ChoiceModel> choiceDomainMapper)
		{
			_choiceDomainMapper = choiceDomainMapper;
		}
		public Question MapToEntity(QuestionModel model)
		{
			return new Question
			{
				Id = model.Id,
				DisplayText = model.DisplayText,
				ResponseType = (ResponseType)model.ResponseType,
				Choices = model.Choices.IsNullOrEmpty() ? new List<Choice>() : model.Choices.Select(a => _choiceDomainMapper.MapToEntity(a)).EmptyIfNull().ToList()
			};
		}

		public QuestionModel MapToModel(Question entity)
		{
			return new QuestionModel
			{
				Id = entity.Id,
				DisplayText = entity.DisplayText,
				ResponseType = (QuestionResponseType)entity.ResponseType,
				Choices = entity.Choices.IsNullOrEmpty() ? null : entity.Choices.Select(a => _choiceDomainMapper.MapToModel(a))
			};
		}
	}
}
