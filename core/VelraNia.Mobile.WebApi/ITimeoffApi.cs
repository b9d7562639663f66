/*
 * Declares time-off calls for an employee's policies and requests; unlike its neighbours it uses
 * models from the shared namespace and returns List rather than IEnumerable.
 */
using VelraNia.Shared.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.WebApi
{
    public interface ITimeOffApi
    {
        Task<List<TimeOffEmployeePolicyModel>> GetEmployeeTimeOffPolicies(int employeeId);

        Task<TimeOffEmployeePolicyModel> GetEmployeeTimeOffPolicy(int employeeId, int policyId);

        /// <summary>
        /// pageNumber and count page through requests filtered by policy, type and employee.
        /// </summary>
        Task<List<TimeOffRequestModel>> GetTimeOffRequests(int policyId, int type, int employeeId, int pageNumber, int count);

        Task<TimeOffRequestModel> GetTimeOffRequest(int requestId);

        Task<Models.ApiResult<string>> PostTimeOffRequest(TimeOffRequestModel timeOffRequestModel);
        Task<Models.ApiResult<string>> PostCancelTimeOffRequest(int timeOffRequestId);
    }
}
