/*
 * Keeps one lazily created validator per model type and dispatches to it by type. Each property
 * builds its validator on the first read and reuses it after that. Validate<T> scans this class's
 * declared properties for one whose type's base class is AbstractValidator<T>, reads it through
 * its getter so lazy creation still happens, and runs it. With no match it returns null, not an
 * empty result.
 */
using System.Linq;
using System.Reflection;
using FluentValidation;
using FluentValidation.Results;

namespace VelraNia.Mobile.Models.Validation
{
	public static class MobileValidation
	{
		private static readonly TypeInfo _type = typeof(MobileValidation).GetTypeInfo();

		private static MobileLoginValidator _mobileLoginValidator;

		public static MobileLoginValidator MobileLoginValidator
		{
			get { return _mobileLoginValidator ?? (_mobileLoginValidator = new MobileLoginValidator()); }
		}

		private static BreakModelValidator _breakModelValidator;

		public static BreakModelValidator BreakModelValidator
		{
			get { return _breakModelValidator ?? (_breakModelValidator = new BreakModelValidator()); }
		}

		private static ClockEventModelValidator _clockEventValidator;

		public static ClockEventModelValidator ClockEventModelValidator
		{
			get { return _clockEventValidator ?? (_clockEventValidator = new ClockEventModelValidator()); }
		}

		private static JobModelValidator _jobModelValidator;

		public static JobModelValidator JobModelValidator
		{
			get { return _jobModelValidator ?? (_jobModelValidator = new JobModelValidator()); }
		}

		private static LocationModelValidator _locationModelValidator;

		public static LocationModelValidator LocationModelValidator
		{
			get { return _locationModelValidator ?? (_locationModelValidator = new LocationModelValidator()); }
		}

		private static EmployeeModelValidator _employeeModelValidator;

		public static EmployeeModelValidator EmployeeModelValidator
		{
			get { return _employeeModelValidator ?? (_employeeModelValidator = new EmployeeModelValidator()); }
		}

		public static ValidationResult Validate<T>(T instance)
		{
			// Matches the compile-time T exactly, not the instance's runtime type, so a JobModel
			// subclass passed as itself finds no validator.
			var iType = typeof(T);
			// Every property declared here must have a type whose direct base is generic, since
			// the search reads the first type argument of that base.
			var field = _type.DeclaredProperties
				.FirstOrDefault(q => q.PropertyType.GetTypeInfo().BaseType.GenericTypeArguments[0] == iType);

			if (field != null)
			{
				var validator = (IValidator<T>)field.GetValue(null);
				return validator.Validate(instance);
			}

			return null;
		}
	}
}
