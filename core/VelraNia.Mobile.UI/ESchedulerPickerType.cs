/*
 * Only two distinct values exist; every other member aliases EMPLOYEE or JOB.
 */
namespace VelraNia.Mobile.UI
{
    public enum SchedulerPickerType
    {
        EMPLOYEE,
        JOB,
        Employee = EMPLOYEE,
        Job = JOB,
        ByEmployee = EMPLOYEE,
        ByJob = JOB,
        Initial = EMPLOYEE,
        Color = JOB
    }
}
