/*
 * Selects which prompt is shown: location, notification or login settings.
 */
namespace VelraNia.Mobile.UI.SignInPrompt
{
    public enum PromptType
    {
        Location,
        Notification,
        LoginSettings
    }
}
