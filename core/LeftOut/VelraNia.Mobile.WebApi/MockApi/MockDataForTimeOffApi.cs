/*
 * Builds a fixed set of time-off fixtures once, in the static constructor, and exposes them
 * through internal read-only fields that mock API classes hand back directly. The two policies are
 * created first because the employee-policy and request entries reference them through their
 * Policy properties. The single-item fields and the lists are then filled from the same private
 * arrays, so they hold the same object instances, and a change made through one field shows
 * through all of them. Date values are computed from DateTime.UtcNow when the type is first used.
 * The two post helpers build a new success result on every call.
 */
using System;
using System.Collections.Generic;
using VelraNia.Mobile.Models;

namespace VelraNia.Mobile.WebApi.MockApi
{
    internal static class MockDataForTimeOffApi
    {
        /// <summary>
        /// The runtime runs this before any static member is first read. The assignments must stay
        /// in this order, because later initializers index TimeOffPolicyArray and the final fields
        /// index all three arrays.
        /// </summary>
        static MockDataForTimeOffApi()
        {
            // These caps feed MaxCarryoverHours: 80 goes to the paid-time-off policy and 60 to the
            // sick-time policy.
            const int maxCarryOverHours1 = 80;
            const int maxCarryOverHours2 = 60;

            TimeOffPolicyArray = new[]
            {
                new TimeOffPolicyModel
                {
                    // Both policies accrue 3.384 hours weekly. They differ in balance cap (120 vs
                    // 100), carry-over cap and waiting period (3 vs 1 days).
                    AccrualHours = 3.384M,
                    AccrualMethod = CSTimeOffAccrualMethod.WeeklyAccrual,
                    CompanyId = 1,
                    DateCreated = DateTime.UtcNow.AddDays(30),
                    MaxBalanceHours = 120M,
                    MaxCarryoverHours = maxCarryOverHours1,
                    PolicyName = "UI Test PTO policy",
                    TimeOffPolicyId = 1,
                    Type = CSTimeOffPolicyType.PaidTimeOff,
                    WaitingPeriodDays = 3
                },
                new TimeOffPolicyModel
                {
                    AccrualHours = 3.384M,
                    AccrualMethod = CSTimeOffAccrualMethod.WeeklyAccrual,
                    CompanyId = 1,
                    DateCreated = DateTime.UtcNow.AddDays(30),
                    MaxBalanceHours = 100M,
                    MaxCarryoverHours = maxCarryOverHours2,
                    PolicyName = "UI Test Sick policy",
                    TimeOffPolicyId = 2,
                    Type = CSTimeOffPolicyType.SickTime,
                    WaitingPeriodDays = 1,
                }
            };

            // Each entry points Policy at the array element whose TimeOffPolicyId matches its own:
            // id 1 maps to element 0 and id 2 to element 1. Keep these in step if entries are
            // reordered.
            TimeOffEmployeePolicyArray = new[]
            {
                new TimeOffEmployeePolicyModel
                {
                    // The hour figures are plain fixture numbers that add up. The first entry has
                    // 70 remaining plus 5 requested, which makes 75 available; the second has 70
                    // plus 15, which makes 85.
                    CompanyId = 1,
                    EmployeeId = 1,
                    HoursAvailable = 75,
                    HoursRemaining = 70,
                    AccuralMethodDescription = "Accural method Description",
                    RequestedHours = 5,
                    Policy = TimeOffPolicyArray[0],
                    TimeOffPolicyId = 1
                },
                new TimeOffEmployeePolicyModel
                {
                    CompanyId = 1,
                    EmployeeId = 1,
                    HoursAvailable = 85,
                    HoursRemaining = 70,
                    AccuralMethodDescription = "Accural method Description",
                    RequestedHours = 15,
                    Policy = TimeOffPolicyArray[1],
                    TimeOffPolicyId = 2
                }
            };

            // Start and End are built from today's UTC year, month and day with fixed hours. The
            // first request runs 9:00 to 17:00 today, which gives 8 hours to match HoursTotal. The
            // second starts at 9:00 yesterday and ends at 17:00 today. Both use the first policy.
            TimeOffRequestModelArray = new[]
            {
                new TimeOffRequestModel
                {
                    CompanyId = 1,
                    DateCreated = DateTime.UtcNow.AddDays(30),
                    Description = "Request model timeoff",
                    EmployeeId = 1,
                    Start =  new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 9, 0, 0),
                    End =  new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 17, 0, 0),
                    HoursTotal = 8.0M,
                    Policy = TimeOffPolicyArray[0],
                    Status = CSTimeOffRequestStatus.Pending,
                    TimeOffRequestId = 1,
                    TimeOffPolicyId = 1,
                    TimeOffDays = new List<TimeOffRequestDayModel>
                    {
                        new TimeOffRequestDayModel {
                            Start = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 9, 0, 0),
                            End = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 5, 0, 0),
                            Minutes = TimeSpan.FromHours(8.0).Minutes }
            }

                },
                new TimeOffRequestModel
                {
                    CompanyId = 1,
                    DateCreated = DateTime.UtcNow.AddDays(30),
                    Description = "Request model timeoff 2",
                    EmployeeId = 1,
                    Start =  new DateTime(DateTime.UtcNow.AddDays(-1).Year, DateTime.UtcNow.AddDays(-1).Month, DateTime.UtcNow.AddDays(-1).Day, 9, 0, 0),
                    End =  new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 17, 0, 0),
                    HoursTotal = 8.0M,
                    Policy = TimeOffPolicyArray[0],
                    Status = CSTimeOffRequestStatus.Pending,
                    TimeOffRequestId = 1,
                    TimeOffPolicyId = 1,
                    TimeOffDays = new List<TimeOffRequestDayModel>
                    {
                        new TimeOffRequestDayModel {
                            // This request splits today into two blocks of 4 hours each, 9:00 to
                            // 13:00 and 13:00 to 17:00.
                            Start = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 9, 0, 0),
                            End = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 13, 0, 0),
                            Minutes = TimeSpan.FromHours(4.0).Minutes },
                            new TimeOffRequestDayModel {
                                Start = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 13, 0, 0),
                                End = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 17, 0, 0),
                                Minutes = TimeSpan.FromHours(4.0).Minutes }
            }

                }
            };

            // The single-item field is the first array element itself, not a copy, so it is the
            // same instance as the first entry of the list.
            TimeOffPolicyModel = TimeOffPolicyArray[0];
            TimeOffPolicyModels = new List<TimeOffPolicyModel>()
            {
                TimeOffPolicyArray[0],
                TimeOffPolicyArray[1]
            };

            TimeOffEmployeePolicyModel = TimeOffEmployeePolicyArray[0];
            TimeOffEmployeePolicyModels = new List<TimeOffEmployeePolicyModel>()
            {
                TimeOffEmployeePolicyArray[0],
                TimeOffEmployeePolicyArray[1]
            };

            TimeOffRequestModel = TimeOffRequestModelArray[0];
            TimeOffRequestModels = new List<TimeOffRequestModel>()
            {
                TimeOffRequestModelArray[0],
                TimeOffRequestModelArray[1]
            };
        }

        /// <summary>
        /// These arrays only feed the exposed fields. Readonly fixes the array references, but the
        /// model objects inside can still be modified.
        /// </summary>
        private static readonly TimeOffPolicyModel[] TimeOffPolicyArray;
        private static readonly TimeOffEmployeePolicyModel[] TimeOffEmployeePolicyArray;
        private static readonly TimeOffRequestModel[] TimeOffRequestModelArray;

        /// <summary>
        /// The mock API reads these fields, and each one is assigned exactly once, in the static
        /// constructor.
        /// </summary>
        internal static readonly TimeOffPolicyModel TimeOffPolicyModel;
        internal static readonly List<TimeOffPolicyModel> TimeOffPolicyModels;

        internal static readonly TimeOffEmployeePolicyModel TimeOffEmployeePolicyModel;
        internal static readonly List<TimeOffEmployeePolicyModel> TimeOffEmployeePolicyModels;

        internal static readonly TimeOffRequestModel TimeOffRequestModel;
        internal static readonly List<TimeOffRequestModel> TimeOffRequestModels;

        /// <summary>
        /// Sets only Status to Success and takes no input, so every cancel request reports success.
        /// </summary>
        public static ApiResult<string> PostCancelTimeOffRequestResponse()
        {
            return new ApiResult<string>
            {
                Status = PostStatus.Success,
            };
        }

        /// <summary>
        /// Works the same as the cancel helper: a fresh result with Status set to Success.
        /// </summary>
        public static ApiResult<string> PostTimeOffRequestResponse()
        {
            return new ApiResult<string>
            {
                Status = PostStatus.Success,
            };
        }

    }
}
