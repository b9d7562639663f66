/*
 * Allows only EventType values from 0 to 3 inclusive; any other value fails validation.
 */
using VelraNia.Mobile.Models;
using FluentValidation;

namespace VelraNia.Mobile.Models.Validation
{
	public class ClockEventModelValidator : AbstractValidator<ClockEventModel>
	{
		public ClockEventModelValidator()
		{
			RuleFor(_ => _.EventType).InclusiveBetween(0, 3);
		}
	}
}
