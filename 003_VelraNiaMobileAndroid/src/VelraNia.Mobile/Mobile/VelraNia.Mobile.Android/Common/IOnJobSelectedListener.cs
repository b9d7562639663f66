using VelraNia.Mobile.Droid.Features.JobPicker;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// Told by <see cref="JobTaskPickerAdapter"/> which job row was tapped.
    /// </summary>
    public interface IOnJobSelectedListener
    {
        void OnJobSelected(JobTaskPickedEventArgs args);
    }
}
