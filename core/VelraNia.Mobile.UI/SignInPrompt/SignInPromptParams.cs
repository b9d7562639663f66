/*
 * Settings handed to the sign-in prompt driver at resolve time.
 */
namespace VelraNia.Mobile.UI.SignInPrompt
{
    public class SignInPromptParams
    {
        public PromptType PromptType { get; set; }
        public bool IsLocationRequired { get; set; }
        public bool IsGPSTrakEnabled { get; set; }
    }
}
