/*
 * Implements IAuthApi without any network call. Logins, permissions and company settings return
 * the fixed models from MockDataAuthApi whatever the inputs are. The two email-link requests
 * complete at once, and the two password-change calls throw NotSupportedException.
 */
using System;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.Authentication;

namespace VelraNia.Mobile.WebApi.MockApi.Auth
{
  public class MockAuthApi : IAuthApi
  {
    /// <summary>
    /// These expression bodies throw as soon as the method is called instead of returning a faulted
    /// task, so the exception reaches the caller before any await.
    /// </summary>
    public Task<ChangePasswordResponseModel> ChangePassword(string password) => throw new NotSupportedException();

    public Task<CompanySettingsModel> GetCompanySettings() => Task.FromResult(MockDataAuthApi.CompanySettingsModel);

    public Task GetLoginLinkViaEmail(string email) => Task.CompletedTask;

    public Task GetPasswordChangeLoginLink(string email) => Task.CompletedTask;

    public Task<ChangePasswordTokenResponseModel> GetPasswordChangeToken() => throw new NotSupportedException();

    public Task<EmployeePermissionModel> GetPermissions() => Task.FromResult(MockDataAuthApi.EmployeePermissionModel);

    public Task<EmployeeModel> LoginAsync(MobileLoginModel credentials) => Task.FromResult(MockDataAuthApi.EmployeeModel);

    public Task<AuthenticationResult> LoginAsync(string token) => Task.FromResult(MockDataAuthApi.AuthenticationResult);
  }
}
