using System.Threading.Tasks;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.Services.Authentication
{
    public interface IAuthenticatorSupport
    {
        Task<(Employee employee, string originalTimeZone)> FinalizeLogin(EmployeeModel empModel);
        
        Task PurgeData();
    }
}
