/*
 * Accepts every value of T, returning success without inspecting it.
 */
namespace VelraNia.Mobile.UI.Validation
{
    public class DefaultValidator<T> : IValidator<T>
    {
        ValidationResult IValidator<T>.Validate(T data)
        {
            return ValidationResult.CreateForSuccess();
        }
    }
}
