/*
 * Picker modes for choosing either a job or a task.
 */
namespace VelraNia.Mobile.UI.TimeTracking
{
    public enum JobTaskPickerType
    {
        Job,
        Task
    }
}
