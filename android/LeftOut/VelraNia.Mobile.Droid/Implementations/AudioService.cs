/*
 * Plays Android's navigation-up system sound as button-click feedback, and reports any failure as
 * a handled exception instead of passing it to the caller.
 */
using Android.App;
using Android.Content;
using Android.Media;
using VelraNia.Mobile.Core;
using VelraNia.Mobile.Interfaces;

namespace VelraNia.Mobile.Droid.Implementations
{
    public class AudioService : IAudioService
    {
        public void PlayButtonClick()
        {
            try
            {
                var audioManager = (AudioManager)Application.Context.GetSystemService(Context.AudioService);
                audioManager.PlaySoundEffect(SoundEffect.NavigationUp);
            }
            catch(System.Exception ex)
            {
                App.Reporting.HandledException(ex);
            }
        }
    }
}
