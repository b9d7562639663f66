/*
 * Declares a contract for finishing a login, returning an employee or an error message, and for
 * clearing stored data.
 */
using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Core.Authentication
{
    public interface IAuthenticatorSupport
    {
        Task<(Employee Employee, string ErrorMessage)> FinalizeLogin(EmployeeModel empModel);

        void PurgeData();
    }
}
