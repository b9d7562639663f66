using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Services.Employees
{
    public interface IEmployeeService
    {
        IObservable<Employee> CurrentUser { get; }
        Employee User { get; }
        EmployeePermission Permissions { get; }

        Task<bool> SaveEmailNotificationSettings(EmailNotificationType taggedOption, EmailNotificationType followedOption);
        IEnumerable<Employee> GetEmployees();
        Task<IEnumerable<Employee>> GetEmployeesAsync(IEnumerable<int> availableIds);
        Task<IEnumerable<CrewHistory>> GetAllCrewHistories();
        Task DeleteCrewHistories(IEnumerable<CrewHistory> crewHistories);
        Task<IEnumerable<Employee>> GetManagedEmployeesAsync();
        Task<IEnumerable<Employee>> GetKioskUsers(string pin = null);
        Task<IEnumerable<Group>> GetManagedGroupsAsync();
        Task<Employee> GetEmployeeAsync(int employeeId);
        Task<int> SaveEmployeeAsync(Employee employee);
        /// <summary>
        /// actionType takes the constants in Permission, PermissionEnum and Feature, all of which
        /// come from CSPermittedActionType.
        /// </summary>
        Task<bool> IsPermitted(int actionType, int employeeId);
        Task<bool> IsPermitted(int actionType, List<int> employeeIds);
        Task<bool> IsPermitted(int actionType);
        void LogInUser(Employee employee, EmployeePermission permission);
        void LogOutUser();
        Task<CompanySettings> GetCompanySettings();
        void SynchronizeEmployees(SyncPackage<EmployeeModel> package);
        int SaveEmployeePermission(EmployeePermission employeePermission);
        Task<bool> PushObjectSyncChanged(int employeeId);
    }
}
