/*
 * Declares no rules, so validating any employee model succeeds.
 */
using FluentValidation;

namespace VelraNia.Mobile.Models.Validation
{
	public class EmployeeModelValidator : AbstractValidator<EmployeeModel>
	{
		public EmployeeModelValidator()
		{
		}
	}
}
