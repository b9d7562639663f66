using VelraNia.Mobile.Droid.Features.JobPicker;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// Implemented by hosts that react when a job is picked in the job picker.
    /// </summary>
    public interface IOnJobSelectedListener
    {
        void OnJobSelected(JobTaskPickedEventArgs e);
    }
}
