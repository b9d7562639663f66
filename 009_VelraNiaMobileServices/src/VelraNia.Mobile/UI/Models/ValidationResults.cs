using System.Collections.Generic;
using System.Linq;

namespace VelraNia.Mobile.UI.Models
{
    public class ValidationResults<T>
    {
        public List<ValidationError> Errors { get; } = new List<ValidationError>();

        public bool IsValid => !Errors.Any();

        public T Data { get; set; }

        public void AddError(string fieldName, string errorMessage)
        {
            Errors.Add(new ValidationError { FieldName = fieldName, ErrorMessage = errorMessage });
        }
    }

    public class ValidationError
    {
        public string FieldName { get; set; }

        public string ErrorMessage { get; set; }
    }
}
