/*
 * Declares reading an employee's time-off policies and requests, and posting new requests or
 * cancellations.
 */
using VelraNia.Mobile.UI.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraNia.Mobile.Services.TimeOff
{
    public interface ITimeOffService
    {
        Task<IEnumerable<TimeOffEmployeePolicyModel>> GetEmployeeTimeOffPolicies(int employeeId, bool forceReload = false);
        Task<TimeOffEmployeePolicyModel> GetEmployeeTimeOffPolicy(int employeeId, int policyId);
        /// <summary>
        /// Requests are filtered by policy, CSTimeOffRequestStatus and employee, and fetched in
        /// pages chosen by pageNumber and count; forceReload is false when omitted.
        /// </summary>
        Task<IEnumerable<TimeOffRequestModel>> GetTimeOffRequests(
            int policyId,
            CSTimeOffRequestStatus requestType,
            int employeeId,
            int pageNumber,
            int count,
            bool forceReload = false);
        Task<TimeOffRequestModel> GetTimeOffRequest(int requestId);
        Task PostTimeOffRequestAsync(TimeOffRequestModel timeOffRequestModel);
        Task PostCancelTimeOffRequestAsync(TimeOffRequestModel timeOffRequest);
    }
}
