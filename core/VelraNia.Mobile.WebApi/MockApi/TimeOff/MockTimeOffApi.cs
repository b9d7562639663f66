/*
 * Implements the time-off API over the static data in MockDataForTimeOffApi and ignores every id,
 * type and paging argument. Reads return the same shared objects on every call. Both post methods
 * report success without recording anything.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.WebApi;
using VelraNia.Shared.Models;

namespace VelraNia.Mobile.WebApi.MockApi.TimeOff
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
        /// pageNumber and count are not applied, so the same two-request list comes back for any
        /// page.
        /// </summary>
        public Task<List<TimeOffRequestModel>> GetTimeOffRequests(int policyId, int type, int employeeId, int pageNumber, int count)
        {
            return Task.FromResult(MockDataForTimeOffApi.TimeOffRequestModels);
        }

        /// <summary>
        /// Only Status is set, to Success; the other result fields keep their defaults.
        /// </summary>
        public Task<ApiResult<string>> PostCancelTimeOffRequest(int timeOffRequestId)
        {
            return Task.FromResult(new ApiResult<string>
            {
                Status = PostStatus.Success,
            });
        }

        public Task<ApiResult<string>> PostTimeOffRequest(TimeOffRequestModel timeOffRequestModel)
        {
            return Task.FromResult(new ApiResult<string>
            {
                Status = PostStatus.Success,
            });
        }
    }
}
