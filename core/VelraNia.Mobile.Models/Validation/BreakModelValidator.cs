/*
 * FluentValidation rules for breaks: BreakType must be 0 or 1, and an End that is set may not come
 * before Start. A break with no End passes.
 */
using VelraNia.Mobile.Models;
using FluentValidation;

namespace VelraNia.Mobile.Models.Validation
{
	public class BreakModelValidator : AbstractValidator<BreakModel>
	{
		public BreakModelValidator()
		{
			RuleFor(_ => _.BreakType).InclusiveBetween(0, 1);

			RuleFor(_ => _.End).GreaterThanOrEqualTo(_ => _.Start)
				.When(q => q.End.HasValue)
				.WithMessage("End time must be beyond start time");
		}
	}
}
