namespace VelraNia.Mobile.UI
{
    public enum SchedulerPickerType
    {
        EMPLOYEE,
        JOB
    }
}
