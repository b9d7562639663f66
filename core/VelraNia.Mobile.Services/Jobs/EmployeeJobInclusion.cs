namespace VelraNia.Mobile.Services.Jobs
{
    public enum EmployeeJobInclusion
    {
        All,
        Intersection,
        Union,
        Active
    }
}
