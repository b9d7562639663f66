/*
 * Immutable outcome of a validation. Success has a null error and field, while failure carries a
 * message and the offending property's name. The private constructor leaves the two internal
 * factories as the only way to create one.
 */
namespace VelraNia.Mobile.UI.Validation
{
    public class ValidationResult
    {
        public bool IsValid { get; }
        public string Error { get; }
        public string Field { get; }

        private ValidationResult(bool isValid, string error, string field)
        {
            IsValid = isValid;
            Error = error;
            Field = field;
        }

        internal static ValidationResult CreateForSuccess() => new ValidationResult(true, null, null);
        internal static ValidationResult CreateForError(string message, string field) => new ValidationResult(false, message, field);
    }
}
