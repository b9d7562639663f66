using VelraNia.Mobile.Interfaces;
using Android.Media;

namespace VelraNia.Mobile.Droid.Implementations
{
    public class AudioService : IAudioService
    {
        private readonly IReportingService _reportingService;

        public AudioService(IReportingService reportingService)
        {
            _reportingService = reportingService;
        }

        public void PlayButtonClick()
        {
            // Any failure getting the audio manager or playing the effect is reported rather than
            // thrown, so the click sound cannot break the caller.
            try
            {
            var audioManager = (AudioManager)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.AudioService);
                audioManager.PlaySoundEffect(SoundEffect.NavigationUp);

            }
            catch (System.Exception ex)
            {
                _reportingService.HandledException(ex);
            }
        }
    }
}
