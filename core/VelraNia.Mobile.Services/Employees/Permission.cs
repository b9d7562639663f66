using VelraNia.Mobile.Domain;

namespace VelraNia.Mobile.Services.Employees
{
    /// <summary>
    /// The action types the screens pass to <see cref="IEmployeeService.IsPermitted(int)"/>, by the names they use.
    /// Client names and clock exceptions go with viewing time sheets.
    /// </summary>
    public static class Permission
    {
        public const int Edit = CSPermittedActionType.Edit;
        public const int EditTimeSheet = CSPermittedActionType.EditTime;
        /// <summary>
        /// Both names share ViewTime, so granting one grants the other, and a switch cannot have
        /// both as separate cases.
        /// </summary>
        public const int ViewClientNames = CSPermittedActionType.ViewTime;
        public const int ViewExceptions = CSPermittedActionType.ViewTime;
    }

    public static class PermissionEnum
    {
        public const int EditSchedules = CSPermittedActionType.EditSchedule;
    }

    public static class Feature
    {
        /// <summary>
        /// Same value as Permission.EditTimeSheet.
        /// </summary>
        public const int Timesheets = CSPermittedActionType.EditTime;
    }
}
