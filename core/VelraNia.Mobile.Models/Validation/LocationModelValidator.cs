/*
 * Declares no rules, so validating any location model succeeds.
 */
using FluentValidation;

namespace VelraNia.Mobile.Models.Validation
{
	public class LocationModelValidator : AbstractValidator<LocationModel>
	{
		public LocationModelValidator()
		{
		}
	}
}
