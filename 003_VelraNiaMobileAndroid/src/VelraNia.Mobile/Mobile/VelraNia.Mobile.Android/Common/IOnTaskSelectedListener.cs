using VelraNia.Mobile.Droid.Features.JobPicker;

namespace VelraNia.Mobile.Droid.Common
{
    /// <summary>
    /// Told by <see cref="JobTaskPickerAdapter"/> which task row was tapped.
    /// </summary>
    public interface IOnTaskSelectedListener
    {
        void OnTaskSelected(JobTaskPickedEventArgs args);
    }
}
