/*
 * Declares the steps that finish a login. FinalizeLogin returns a named tuple holding either an
 * Employee or an error message. Other members check signup progress and purge local data.
 */
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Services.Authentication
{
    public interface IAuthenticatorSupport
    {
        Task<(Employee Employee, string ErrorMessage)> FinalizeLogin(EmployeeModel empModel);

        bool IsCompanySignupComplete(EmployeeModel employeeModel);

        Task<bool> CheckSignupStepStatus(EmployeeModel employeeModel);
        
        Task PurgeData();
    }
}
