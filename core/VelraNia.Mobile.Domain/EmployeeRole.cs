namespace VelraNia.Mobile.Domain
{
    /// <summary>
    /// Values of <see cref="Employee.Role"/>: the owner is the company's own account.
    /// </summary>
    public static class EmployeeRole
    {
        /// <summary>
        /// A const, so the RoleEnum.Company value is copied in when this assembly compiles.
        /// </summary>
        public const byte Owner = VelraNia.Mobile.Models.EmployeeModel.RoleEnum.Company;
    }
}
