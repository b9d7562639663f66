/*
 * Contract for authentication: logging in by credentials or by token, requesting emailed login or
 * password-change links, changing the password, and reading permissions and company settings.
 */
using System.Threading.Tasks;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.Authentication;

namespace VelraNia.Mobile.WebApi
{
  public interface IAuthApi
  {
    Task<EmployeeModel> LoginAsync(MobileLoginModel credentials);
    Task<EmployeePermissionModel> GetPermissions();
    Task GetLoginLinkViaEmail(string email);
    Task<AuthenticationResult> LoginAsync(string token);
    Task<CompanySettingsModel> GetCompanySettings();
    Task GetPasswordChangeLoginLink(string email);
    Task<ChangePasswordTokenResponseModel> GetPasswordChangeToken();
    Task<ChangePasswordResponseModel> ChangePassword(string password);
  }
}
