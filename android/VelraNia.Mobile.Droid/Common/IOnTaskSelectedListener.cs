using VelraNia.Mobile.Droid.Features.JobPicker;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// Implemented by hosts that react when a task is picked in the job picker.
    /// </summary>
    public interface IOnTaskSelectedListener
    {
        void OnTaskSelected(JobTaskPickedEventArgs e);
    }
}
