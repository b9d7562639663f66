using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Shared.Models;

namespace VelraNia.Mobile.WebApi
{
    public class TimeOffApi : ITimeOffApi
    {
        private const string V2_ROUTE = "api/mobile/v2/timeoff";
        private readonly IWebApi _api;

        #region Constructors

        public TimeOffApi(IWebApi api)
        {
            _api = api;
        }

        #endregion

        public Task<List<TimeOffEmployeePolicyModel>> GetEmployeeTimeOffPolicies(int employeeId)
        {
            // Both policy calls share this path; a second segment with the policy id picks one
            // policy.
            return _api.GetAsync<List<TimeOffEmployeePolicyModel>>($"{V2_ROUTE}/policies/{employeeId}");
        }

        public Task<TimeOffEmployeePolicyModel> GetEmployeeTimeOffPolicy(int employeeId, int policyId)
        {
            return _api.GetAsync<TimeOffEmployeePolicyModel>($"{V2_ROUTE}/policies/{employeeId}/{policyId}");
        }

        public Task<List<TimeOffRequestModel>> GetTimeOffRequests(int policyId, int type, int employeeId, int pageNumber, int count)
        {
            // All five values are always sent, even when zero; pageNumber and count page the
            // result.
            return _api.GetAsync<List<TimeOffRequestModel>>($"{V2_ROUTE}/requests?PolicyId={policyId}&Type={type}&EmployeeId={employeeId}&PageNumber={pageNumber}&Count={count}");
        }

        public Task<TimeOffRequestModel> GetTimeOffRequest(int requestId)
        {
            return _api.GetAsync<TimeOffRequestModel>($"{V2_ROUTE}/requests/{requestId}");
        }

        public Task<Models.ApiResult<string>> PostTimeOffRequest(TimeOffRequestModel timeOffRequestModel)
        {
            // The answer is read as an ApiResult from the response body, not as a bare status
            // code.
            return _api.PostAsync<Models.ApiResult<string>>($"{V2_ROUTE}/requests/create", timeOffRequestModel);
        }

        public Task<Models.ApiResult<string>> PostCancelTimeOffRequest(int timeOffRequestId)
        {
            // The id travels in the path and the body is null.
            return _api.PostAsync<Models.ApiResult<string>>($"{V2_ROUTE}/requests/{timeOffRequestId}/cancel", null);
        }
    }
}
