/*
 * Wraps a time-off web API with a cache partitioned by the signed-in employee, and turns the API
 * results into UI models. Reads go through the fluent cache: key and region select the entry, and
 * the fetch lambda calls the API only when no usable value is cached. Submitting or cancelling a
 * request sends it to the API, then checks the returned status, then replaces the cache, then logs
 * a reporting event. Every cached read needs an authenticated user, because the region is built
 * from the current user's employee id.
 */
using VelraNia.Mobile.Data;
using VelraNia.Mobile.Domain;
using VelraNia.Mobile.Domain.Authentication;
using VelraNia.Mobile.Models;
using VelraNia.Mobile.Services.TimeOff;
using VelraNia.Mobile.UI.Models;
using VelraNia.Mobile.WebApi;
using FluentCache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TimeOffEmployeePolicyModel = VelraNia.Mobile.UI.Models.TimeOffEmployeePolicyModel;
using TimeOffRequestModel = VelraNia.Mobile.UI.Models.TimeOffRequestModel;

namespace VelraNia.Mobile.Core.TimeOff
{
    public class TimeOffService : ITimeOffService
    {
        private readonly ITimeOffApi _timeOffApi;
        private readonly IReportingService _reportingService;
        /// <summary>
        /// Called again by InvalidateCache, so the instance held in _cache can change over the
        /// service's lifetime.
        /// </summary>
        private readonly Func<ICache> _cacheFactory;
        /// <summary>
        /// Called on every cache lookup, so the region follows whoever is signed in at that moment.
        /// </summary>
        private readonly Func<User> _userFactory;
        /// <summary>
        /// Not readonly because InvalidateCache swaps in a new instance from _cacheFactory.
        /// </summary>
        private ICache _cache;

        public TimeOffService(ITimeOffApi timeOffApi,
            IReportingService reportingService,
            Func<ICache> cacheFactory,
            Func<User> userFactory)
        {
            _timeOffApi = timeOffApi;
            _reportingService = reportingService;
            _cacheFactory = cacheFactory;
            _cache = cacheFactory();
            _userFactory = userFactory;
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<TimeOffEmployeePolicyModel>> GetEmployeeTimeOffPolicies(int employeeId, bool forceReload = false)
        {
            // The employee id is passed as a cache parameter, so each employee's policy list is
            // stored separately under "policies"; forceReload makes an existing cached value count
            // as invalid and be fetched again.
            var result = await _cache.WithKey("policies")
                 .WithRegion(GetRegion())
                 .WithParameters(employeeId)
                 .RetrieveUsingAsync((int empId) =>
                 {
                     return _timeOffApi.GetEmployeeTimeOffPolicies(employeeId);
                 })
                 .InvalidateIf((cache) => cache.Value != null && forceReload == true)
                 .ExpireAfter(TimeSpan.FromSeconds(30))
                 .GetValueAsync();
            return result.ToTimeOffEmployeePolicyUIModel();
        }

        /// <inheritdoc/>
        public async Task<TimeOffEmployeePolicyModel> GetEmployeeTimeOffPolicy(int employeeId, int policyId)
        {
            var result = await _cache.WithKey("policies")
                 .WithRegion(GetRegion())
                 .RetrieveUsingAsync(() =>
                 {
                     return _timeOffApi.GetEmployeeTimeOffPolicy(employeeId, policyId);
                 })
                 .InvalidateIf((p) =>   p.Value != null)
                 .ExpireAfter(TimeSpan.FromSeconds(30))
                 .GetValueAsync();
            return result.ToTimeOffEmployeeUIModel();
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<TimeOffRequestModel>> GetTimeOffRequests(int policyId, CSTimeOffRequestStatus requestType, int employeeId, int pageNumber, int count, bool forceReload = false)
        {
            // The key is per policy (policy 7 gives "pid:7"), and status, employee, page and count
            // are parameters, so each page of each filter is cached on its own.
            var result = await _cache.WithKey(GetPolicyIdKey(policyId))
                 .WithRegion(GetRegion())
                 .WithParameters(requestType, employeeId, pageNumber, count)
                 .RetrieveUsingAsync((CSTimeOffRequestStatus rt, int empId, int pgN, int c) =>
                 {
                     // The status enum is sent to the API as its integer value.
                     return _timeOffApi.GetTimeOffRequests(policyId, (int)rt, empId, pgN, c);
                 })
                 .InvalidateIf((p) => p.Value != null && forceReload == true)
                 .ExpireAfter(TimeSpan.FromSeconds(30))
                 .GetValueAsync();
            return result.ToTimeOffRequestsUIModel();
        }

        /// <inheritdoc/>
        public async Task<TimeOffRequestModel> GetTimeOffRequest(int requestId)
        {
            var result = await _cache.WithKey(GetPolicyIdKey(requestId))
                 .WithRegion(GetRegion())
                 .RetrieveUsingAsync(() =>
                 {
                     return _timeOffApi.GetTimeOffRequest(requestId);
                 })
                 .InvalidateIf(c => c.Value != null)
                 .ExpireAfter(TimeSpan.FromSeconds(30))
                 .GetValueAsync();
            return result.ToTimeOffRequestUIModel();
        }

        /// <inheritdoc/>
        public async Task PostTimeOffRequestAsync(TimeOffRequestModel timeOffRequestModel)
        {
            timeOffRequestModel = SanitizeModel(timeOffRequestModel);
            // The model is cleaned before it is converted to the API model, so the API never
            // receives the original DateTimeKind values.
            ApiResult<string> result = await _timeOffApi.PostTimeOffRequest(timeOffRequestModel.ToTimeOffRequestMobileModel());
            // Runs before InvalidateCache and the reporting event, so a failed post throws and
            // leaves the cache and analytics untouched.
            VerifyResult(result);
            InvalidateCache();
            // When the request has no policy, "NA" is reported as the type.
            _reportingService.Event("Time Off Request Submitted", new Dictionary<string, string>
            {
                { "Type", timeOffRequestModel.Policy?.Type.ToString() ?? "NA" }
            });
        }

        /// <inheritdoc/>
        public async Task PostCancelTimeOffRequestAsync(TimeOffRequestModel timeOffRequest)
        {
            ApiResult<string> result = await _timeOffApi.PostCancelTimeOffRequest(timeOffRequest.TimeOffRequestId);
            VerifyResult(result);
            InvalidateCache();
            _reportingService.Event("Time Off Request Canceled", new Dictionary<string, string>
            {
                { "Type", timeOffRequest.Policy?.Type.ToString() ?? "NA" }
            });
        }

        /// <summary>
        /// Changes the passed model in place and returns that same object.
        /// </summary>
        private TimeOffRequestModel SanitizeModel(TimeOffRequestModel timeOffRequestModel)
        {
            // Marking the dates as Unspecified keeps their clock values but removes any local or
            // UTC marking before they are sent.
            timeOffRequestModel.Start = DateTime.SpecifyKind(timeOffRequestModel.Start, DateTimeKind.Unspecified);
            timeOffRequestModel.End = DateTime.SpecifyKind(timeOffRequestModel.End, DateTimeKind.Unspecified);
            // Days whose end is not after their start are dropped: 09:00 to 17:00 spans 480
            // minutes and is kept, while 09:00 to 09:00 spans 0 and is removed. The kept days are
            // stored as a new list.
            timeOffRequestModel.TimeOffDays = timeOffRequestModel.TimeOffDays.EmptyIfNull().Where(x => (x.End - x.Start).TotalMinutes > 0).Select(tod =>
            {
                tod.Start = DateTime.SpecifyKind(tod.Start, DateTimeKind.Unspecified);
                tod.End = DateTime.SpecifyKind(tod.End, DateTimeKind.Unspecified);
                return tod;
            }).ToList();
            return timeOffRequestModel;
        }

        private string GetPolicyIdKey(int policyId)
        {
            return $"pid:{policyId}";
        }

        /// <summary>
        /// For an authenticated user with employee id 42 this returns "timeoff:empId:42". A user
        /// whose IsAuthenticated is not true gets an exception, so no cached read works before
        /// sign-in.
        /// </summary>
        private string GetRegion()
        {
            User user = _userFactory();
            if (user.IsAuthenticated == true)
            {

                return $"timeoff:empId:{user.EmployeeId}";
            }
            throw new InvalidOperationException("Cannot get cache region of unauthenticated user.");
        }

        /// <summary>
        /// Later reads use whatever cache instance the factory returns next.
        /// </summary>
        private void InvalidateCache()
        {
            _cache = _cacheFactory();
        }

        /// <summary>
        /// Turns a failed API status into an exception: ValidationError gives ValidationException,
        /// ServerError gives Exception, and Warning gives InvalidOperationException, each carrying
        /// the payload as its message. Any other status returns normally.
        /// </summary>
        private void VerifyResult(ApiResult<string> result)
        {
            switch (result.Status)
            {
                
                case PostStatus.ValidationError:
                    throw new ValidationException(result.Payload);
                case PostStatus.ServerError:
                    throw new Exception(result.Payload);
                case PostStatus.Warning:
                    throw new InvalidOperationException(result.Payload);
                default:
                    break;
            }
        }


    }

}
