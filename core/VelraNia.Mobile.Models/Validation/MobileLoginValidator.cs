/*
 * Rejects a login whose Email or Password is null, empty or whitespace; the format is not checked.
 */
using FluentValidation;

namespace VelraNia.Mobile.Models.Validation
{
	public class MobileLoginValidator : AbstractValidator<MobileLoginModel>
	{
		public MobileLoginValidator()
		{
			RuleFor(_ => _.Email).NotEmpty();
			RuleFor(_ => _.Password).NotEmpty();
		}
	}
}
