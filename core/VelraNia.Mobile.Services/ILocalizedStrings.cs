/*
 * Declares a lookup that returns the localized string for a resource name.
 */
namespace VelraNia.Mobile.Services
{
    public interface ILocalizedStrings
    {
        string GetStringFromResource(string name);
    }
}
