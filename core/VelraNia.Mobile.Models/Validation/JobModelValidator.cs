/*
 * Name may not be null, empty or whitespace, and RestrictionTypeTask must lie from 0 to 2.
 */
using VelraNia.Mobile.Models;
using FluentValidation;

namespace VelraNia.Mobile.Models.Validation
{
	public class JobModelValidator : AbstractValidator<JobModel>
	{
		public JobModelValidator()
		{
			RuleFor(_ => _.Name).NotEmpty();
			RuleFor(_ => _.RestrictionTypeTask).InclusiveBetween(0, 2);
		}
	}
}
