/*
 * Stands in for the authentication API with canned answers that need no network: each call ignores
 * its arguments and returns a completed task. Model results come from static fields of
 * MockDataForAuthApi, which are built once on first use. Every call therefore hands back the same
 * instance, and a change a caller makes to it is seen by later calls. The two link-request calls
 * instead build a fresh OK response with no content each time.
 */
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Models.Authentication;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using static VelraNia.Locale.DateTimeLocale;

namespace VelraNia.Mobile.WebApi.MockApi
{
    public class MockAuthApi : IAuthApi
    {
        public Task<EmployeeModel> LoginAsync(MobileLoginModel credentials)
        {
            // The credentials are not checked, so any login succeeds with the one fixed employee.
            var employeeModel = MockDataForAuthApi.EmployeeModel;
            return Task.FromResult(employeeModel);
        }

        public Task<AuthenticationResult> LoginAsync(string token)
        {
            // The result carries both an error message and an authenticated employee, so a caller
            // that tests only one of the two takes the matching branch.
            var authenticationResult = MockDataForAuthApi.AuthenticationResult;
            return Task.FromResult(authenticationResult);
        }

        public Task<EmployeePermissionModel> GetPermissions()
        {
            var employeePermissionModel = MockDataForAuthApi.EmployeePermissionModel;
            return Task.FromResult(employeePermissionModel);
        }

        public Task<HttpResponseMessage> GetLoginLinkViaEmail(string email)
        {
            var loginLinkViaEmailResponse = MockDataForAuthApi.GetLoginLinkViaEmailResponse();
            return Task.FromResult(loginLinkViaEmailResponse);
        }

        public Task<CompanySettingsModel> GetCompanySettings()
        {
            var companySettingsModel = MockDataForAuthApi.CompanySettingsModel;
            return Task.FromResult(companySettingsModel);
        }

        public Task<HttpResponseMessage> GetPasswordChangeLoginLink(string email)
        {
            var httpResponseMessage = MockDataForAuthApi.GetPasswordChangeLoginLinkResponse();
            return Task.FromResult(httpResponseMessage);
        }

        public Task<ChangePasswordTokenResponseModel> GetPasswordChangeToken()
        {
            var httpResponseMessage = MockDataForAuthApi.ChangePasswordTokenResponseModel;
            return Task.FromResult(httpResponseMessage);
        }

        public Task<ChangePasswordResponseModel> ChangePassword(string password)
        {
            var httpResponseMessage = MockDataForAuthApi.ChangePasswordResponseModel;
            return Task.FromResult(httpResponseMessage);
        }
    }

    /// <summary>
    /// Static field initializers run in text order, and that matters here. EmployeeModel reads
    /// EmployeePermissionModel, and AuthenticationResult reads EmployeeModel. Moving a field above
    /// the one it uses would leave that reference null.
    /// </summary>
    internal static class MockDataForAuthApi
    {
        internal static readonly CompanySettingsModel CompanySettingsModel = new CompanySettingsModel
        {
            CompanyId = 1,
            Name = "UI Test Company Inc",
            TimeRounding = 1,
            AutoBreakMinutes = 30,
            AutoBreakThresholdMinutes = 1,
            JobStages = new List<JobStageModel>(),
        };
        internal static readonly EmployeePermissionModel EmployeePermissionModel = new EmployeePermissionModel
        {
            EmployeeId = 1,
            MobileJobAdd = true,
            MobileTaskAdd = true,
            MobileCrewManage = true,
            LocationServicesRequired = true,
            LocationInBackground = true,
            EditOwnTime = true,
            EditOwnTimeNotes = true,
            EditJobs = true,
            EditCustomers = true,
            ViewQuotes = true,
            EditQuotes = true,
            ViewInvoices = true,
            EditInvoices = true,
            KioskEnabled = true,
            KioskRole = 0,
            RequirePhotoCapture = false,
            ApproveTime = true,
            ViewWhosWorking = true,
            ViewTimeSheets = true,
            EditTimeSheets = true,
            ViewSchedules = true,
            EditSchedules = true,
            RestrictionTypeEmployee = 0,
            RestrictEmployeeIds = new List<int>(),
            RestrictGroupIds = new List<int>(),
            UsesTimeOff = true
        };
        /// <summary>
        /// StartTime and DateCreated read the clock once, when the class is initialized, not on
        /// each call, so they grow older for the life of the process.
        /// </summary>
        internal static readonly EmployeeModel EmployeeModel = new EmployeeModel
        {
            CompanyId = 1,
            CompanyName = "UI Test Company Inc",
            EmployeeId = 1,
            FirstName = "Test1",
            LastName = "Dude1",
            Email = "test@test.com",
            Password = "qwerty123456",
            KioskPin = "1111",
            Role = 1,
            IsSelected = false,
            IsClockedIn = true,
            Color = "#000000",
            StartTime = DateTime.UtcNow,
            Elapsed = "10",
            IsActive = true,
            Permissions = EmployeePermissionModel,
            DateCreated = DateTime.UtcNow,
            DateUpdated = null,
            DateDeleted = null,
            DateTimeFormat = CSDateTimeFormat.Default,
            FollowedOption = EmailNotificationType.IndividualEmails,
            TaggedOption = EmailNotificationType.IndividualEmails,
            SendSetupSms = true,
            Phone = "555-1234",
            EmployeeDisplayId = "1234"
        };
        internal static readonly AuthenticationResult AuthenticationResult = new AuthenticationResult
        {
            ErrorMessage = "Authentication Error message",
            AuthenticatedEmployee = EmployeeModel
        };
        internal static readonly ChangePasswordTokenResponseModel ChangePasswordTokenResponseModel =
            new ChangePasswordTokenResponseModel {Token = "NewToken"};
        internal static readonly ChangePasswordResponseModel ChangePasswordResponseModel = new ChangePasswordResponseModel(
            0, "NewerToken");

        /// <summary>
        /// A new message is built on each call, so a caller may dispose it without affecting later
        /// calls. Content is set to null explicitly.
        /// </summary>
        public static HttpResponseMessage GetLoginLinkViaEmailResponse()
        {
            return new HttpResponseMessage(HttpStatusCode.OK) {Content = null};
        }

        public static HttpResponseMessage GetPasswordChangeLoginLinkResponse()
        {
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = null };
        }
    }
}
