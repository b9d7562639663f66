/*
 * Generic contract that checks a value of T and reports the outcome as a ValidationResult.
 */
namespace VelraNia.Mobile.UI.Validation
{
    public interface IValidator<T>
    {
        ValidationResult Validate(T data);
    }
}
