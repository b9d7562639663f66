/*
 * Wraps the v2 auth endpoints: password login, emailed login links, link-token login, permission
 * and company-setting lookups, and the password-change flow. Each method builds a route under the
 * auth prefix and passes it to the injected IWebApi. MobileLoginModel serves as the request body
 * for both the email and the token calls.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.Authentication;

namespace VelraNia.Mobile.WebApi
{
    public class AuthApi : IAuthApi
    {
        private const string V2_ROUTE = "api/mobile/v2/auth";
        private readonly IWebApi _api;

        #region Constructors

        public AuthApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        public async Task<EmployeeModel> LoginAsync(MobileLoginModel credentials)
        {
            return await _api.PostAsync<EmployeeModel>($"{V2_ROUTE}/login", credentials);
        }

        public async Task GetLoginLinkViaEmail(string email)
        {
            // Only Email is populated on the body; the call awaits completion and returns no data.
            await _api.PostAsync($"{V2_ROUTE}/link", new MobileLoginModel { Email = email });
        }

        /// <summary>
        /// This LoginAsync overload serves link logins: the token travels in the Password field of
        /// MobileLoginModel, and the reply is read as AuthenticationResult rather than
        /// EmployeeModel.
        /// </summary>
        public Task<AuthenticationResult> LoginAsync(string token)
        {
            return _api.PostAsync<AuthenticationResult>($"{V2_ROUTE}/login/link",
                new MobileLoginModel { Password = token });
        }

        public Task<EmployeePermissionModel> GetPermissions()
        {
            return _api.GetAsync<EmployeePermissionModel>($"{V2_ROUTE}/get/permissions");
        }

        public Task<CompanySettingsModel> GetCompanySettings()
        {
            return _api.GetAsync<CompanySettingsModel>($"{V2_ROUTE}/get/companysetings");
        }

        public Task GetPasswordChangeLoginLink(string email)
        {
            return _api.PostAsync($"{V2_ROUTE}/password/link", new MobileLoginModel { Email = email });
        }

        public Task<ChangePasswordTokenResponseModel> GetPasswordChangeToken()
        {
            return _api.GetAsync<ChangePasswordTokenResponseModel>($"{V2_ROUTE}/password/token");
        }

        /// <summary>
        /// Only the new password is wrapped in ChangePasswordModel; the request body carries no
        /// current password or token.
        /// </summary>
        public Task<ChangePasswordResponseModel> ChangePassword(string password)
        {
            var model = new ChangePasswordModel
            {
                NewPassword = password
            };
            return _api.PostAsync<ChangePasswordResponseModel>($"{V2_ROUTE}/password/change", model);
        }
    }
}
