using System.Collections.Generic;

namespace VelraNia.Mobile.UI.Models
{
    /// <summary>
    /// The outcome of a validation: valid, or the field that failed and why.
    /// </summary>
    public class ValidationResult
    {
        public ValidationResult()
        {
        }

        public ValidationResult(string fieldName, string errorMessage)
        {
            FieldName = fieldName;
            ErrorMessage = errorMessage;
        }

        public string FieldName { get; }

        public string ErrorMessage { get; }

        /// <summary>
        /// Validity depends only on ErrorMessage. The parameterless constructor, or a field name
        /// with a null message, gives a valid result.
        /// </summary>
        public bool IsValid => ErrorMessage == null;
    }

    /// <summary>
    /// The errors of a validation and, when it passed, the data it produced.
    /// </summary>
    public class ValidationResults<T>
    {
        private readonly List<ValidationResult> _errors = new List<ValidationResult>();

        public T Data { get; set; }

        public IEnumerable<ValidationResult> Errors => _errors;

        /// <summary>
        /// Data is not checked here; any added error makes the whole result invalid.
        /// </summary>
        public bool IsValid => _errors.Count == 0;

        public void AddError(string fieldName, string errorMessage)
        {
            _errors.Add(new ValidationResult(fieldName, errorMessage));
        }
    }
}
