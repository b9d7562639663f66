/*
 * Implements ITimeOffApi with canned data from MockDataForTimeOffApi, wrapping each value in an
 * already-completed task so callers can await it without a network call. Every argument is
 * ignored. All employees, policies and page ranges receive the same shared fixture objects, and
 * both post methods report success.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;
using TimeOffRequestModel = VelraNia.Mobile.Models.TimeOffRequestModel;

namespace VelraNia.Mobile.WebApi.MockApi
{
    public class MockTimeOffApi : ITimeOffApi
    {
        public Task<List<TimeOffEmployeePolicyModel>> GetEmployeeTimeOffPolicies(int employeeId)
        {
            return Task.FromResult(MockDataForTimeOffApi.TimeOffEmployeePolicyModels);
        }

        public Task<TimeOffEmployeePolicyModel> GetEmployeeTimeOffPolicy(int employeeId, int policyId)
        {
            return Task.FromResult(MockDataForTimeOffApi.TimeOffEmployeePolicyModel);
        }

        public Task<TimeOffRequestModel> GetTimeOffRequest(int requestId)
        {
            return Task.FromResult(MockDataForTimeOffApi.TimeOffRequestModel);
        }

        /// <summary>
        /// The filter and paging arguments are not applied, so the whole two-item list is returned.
        /// It is the shared static list, so a caller that modifies it changes what later calls
        /// receive.
        /// </summary>
        public Task<List<TimeOffRequestModel>> GetTimeOffRequests(int policyId, int type, int employeeId, int pageNumber, int count)
        {
            return Task.FromResult(MockDataForTimeOffApi.TimeOffRequestModels);
        }

        public Task<ApiResult<string>> PostCancelTimeOffRequest(int timeOffPolicyNumber)
        {
            return Task.FromResult(MockDataForTimeOffApi.PostCancelTimeOffRequestResponse());
        }

        public Task<ApiResult<string>> PostTimeOffRequest(TimeOffRequestModel timeOffRequestModel)
        {
            return Task.FromResult(MockDataForTimeOffApi.PostTimeOffRequestResponse());
        }
    }
}
